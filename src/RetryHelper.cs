/*
 * Calls a string-producing function up to four times until its result passes a check, logging each
 * rejected or throwing attempt. It returns the first accepted string, or an empty string after the
 * fourth failure. Cancellation is checked before each attempt and also stops the waits between
 * attempts.
 */
using System;
using System.Threading;
using System.Threading.Tasks;

internal static class RetryHelper
{
    /// <summary>
    /// 从指定函数检索字符串,直到满足验证条件或达到最大重试次数
    /// </summary>
    /// <param name="contentFunction">获取字符串的函数</param>
    /// <param name="isValid">验证条件,为空时使用默认验证</param>
    /// <param name="functionName">日志中使用的名称</param>
    /// <param name="cancellationToken">取消令牌</param>
    /// <returns>检索到的验证字符串或空字符串表示失败</returns>
    public static async Task<string> RetryAsync(Func<string> contentFunction,
        Func<string, bool> isValid,
        string functionName, CancellationToken cancellationToken)
    {
        if (isValid is null)
        {
            // Without a caller-supplied check, any non-whitespace string is accepted.
            isValid = IsValidContent;
        }

        for (int i = 1; i <= 4; i++)
        {
            cancellationToken.ThrowIfCancellationRequested();
            string content = null;
            try
            {
                content = contentFunction();
                if (isValid(content))
                {
                    if (i > 1)
                    {
                        // This runs only when an earlier attempt failed, and it logs the attempt
                        // number, so success on the second call logs 2.
                        Logger.Log($"{functionName} - [Recovered] - Retries: {i}");
                    }

                    return content;
                }
                else
                {
                    Logger.Log(
                        $"{functionName} - [Validation Failed] - [Attempt {i}] - {content}");
                }
            }
            catch (Exception ex)
            {
                // Exceptions from either the function or the check are logged and counted as a
                // failed attempt instead of being rethrown.
                Logger.Log($"{functionName} - [Error] - [Attempt {i}] - {ex.Message}");
            }

            // Increasing delay before retry
            if (i < 4)
            {
                // The waits grow to 500, 1000 and 1500 ms after attempts one to three, and there
                // is no wait after the last attempt.
                await Task.Delay(500 * i, cancellationToken).ConfigureAwait(false);
            }
        }

        Logger.Log($"{functionName} - [Error] - [Attempt {4}] - Return Empty");
        return string.Empty;
    }

    private static bool IsValidContent(string content)
    {
        return !string.IsNullOrWhiteSpace(content);
    }
}
