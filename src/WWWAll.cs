/*
 * Declares shared enums, a failure callback and an interface for values that serialize themselves
 * into JSON keys or arrays.
 */
using UnityEngine;

public enum Prop
{
    [LabeledEnum( "天界" )] HEAVEN = 1,
    /// <summary>
    /// Implicit values follow HEAVEN, so EARTH is 2 and DEVIL is 3.
    /// </summary>
    [LabeledEnum( "地上界" )] EARTH,
    [LabeledEnum( "魔界" )] DEVIL,
}
public delegate void WWWFailed ( string errorMessage );

public enum RequestStatus
{
	WAIT,
    INIT,
    CONNECTING,
    TIMEOUT,
    DONE
}

public enum RequestError
{
	ERROR,
	ERROR_FATAL
}

public interface IJSONFieldValue
{ // キーや配列のフィールドで使える値
    string Serialize();
}
