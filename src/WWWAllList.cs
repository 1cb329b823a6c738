/*
 * Declares a generic callback that receives a list of results of any element type.
 */
using System.Collections.Generic;

public delegate void WWWAllRequestCompleted<T> ( List<T> results );
