/*
 * Runs an action and retries on any exception; numRetries 2 allows three tries, and retryOver runs
 * after the last one fails. A null action does nothing.
 */
using System;

public static class RetryAction
{
    public static void Do(int numRetries, Action action, Action retryOver)
    {
        if (action == null)
        {
            return;
        }

        do
        {
            try
            {
                action();
                break;
            }
            catch
            {
                if (numRetries <= 0)
                {
                    if (retryOver != null)
                    {
                        retryOver();
                    }
                }
            }
        } while (numRetries --> 0);
    }
}
