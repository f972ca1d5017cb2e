/*
 * Runs a synchronous string operation up to four times, logging each rejected result or thrown
 * exception, and returns a fixed fallback string when no attempt succeeds. The default check
 * rejects blank results and that same fallback.
 */
using System;
using System.Runtime.InteropServices;
using System.Threading;
using System.Threading.Tasks;

internal static class RetryHelper
{
    /// <summary>
    /// Runs an operation with retries and returns a fallback value when every attempt fails
    /// </summary>
    public static async Task<string> RetryAsync(Func<string> operation, Func<string, bool> isAcceptable, string operationName, CancellationToken cancellationToken)
    {
        if (isAcceptable == null) isAcceptable = IsUsableResult;
        // Four attempts, with waits of 500, 1000 and 1500 ms between them and none after the last.
        for (int attempt = 1; attempt <= 4; attempt++)
        {
            // Cancellation is checked outside the try block, so it propagates instead of being
            // logged and retried.
            cancellationToken.ThrowIfCancellationRequested();
            try
            {
                string result = operation();
                if (isAcceptable(result))
                {
                    // First-try successes are not logged.
                    if (attempt > 1)
                        FileLogger.Log($"{operationName}{StringTable.GetString(-489464019)}{attempt}");
                    return result;
                }
                else
                {
                    FileLogger.Log($"{operationName}{StringTable.GetString(-489464064)}{attempt}{StringTable.GetString(-489478327)}{result}");
                }
            }
            catch (Exception ex)
            {
                // Exceptions from the operation are logged and retried, never rethrown.
                FileLogger.Log($"{operationName}{StringTable.GetString(-489463828)}{attempt}{StringTable.GetString(-489478327)}{ex.Message}");
            }

            // Delay grows with each attempt
            if (attempt < 4)
                await Task.Delay(500 * attempt, cancellationToken).ConfigureAwait(false);
        }
        FileLogger.Log($"{operationName}{StringTable.GetString(-489463870)}{4}{StringTable.GetString(-489463873)}");
        return StringTable.GetString(-489463889);
    }

    private static bool IsUsableResult(string result) => !string.IsNullOrWhiteSpace(result) && result != StringTable.GetString(-489463889);
}
