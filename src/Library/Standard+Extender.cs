/*
 * Provides a polling helper that calls a test function until it returns true, a cancel function
 * returns true, or a time budget runs out. The short overloads supply a 3000 ms budget and a 200
 * ms pause. Every overload funnels into the four-argument version, which returns whether the test
 * ever succeeded.
 */
using System.Diagnostics;

namespace Library
{
    public static partial class Standard
    {
        private static readonly int RETRY_WAIT_TIME = 200;
        private static readonly int RETRY_MAX_COUNT = 15;
        private static readonly int RETRY_MAX_TIMEOUT = RETRY_WAIT_TIME * RETRY_MAX_COUNT;

        public static bool Retry(Func<bool> targetMethod)
        {
            return Retry(targetMethod, null, RETRY_MAX_TIMEOUT, RETRY_WAIT_TIME);
        }
        public static bool Retry(Func<bool> targetMethod, int retryTimeoutMilliSeconds, int retryWaitTimeMilliSeconds = 0)
        {
            return Retry(targetMethod, null, retryTimeoutMilliSeconds, retryWaitTimeMilliSeconds);
        }
        public static bool Retry(Func<bool> targetMethod, Func<bool>? cancelMethod)
        {
            return Retry(targetMethod, cancelMethod, RETRY_MAX_TIMEOUT, RETRY_WAIT_TIME);
        }
        /// <summary>
        /// A negative timeout retries without limit until success or cancel. A zero timeout makes
        /// exactly one attempt and no final wait. A wait of zero or less falls back to 200 ms.
        /// </summary>
        public static bool Retry(Func<bool> targetMethod, Func<bool>? cancelMethod, int retryTimeoutMilliSeconds, int retryWaitTimeMilliSeconds = 0)
        {
            cancelMethod ??= () => { return false; };
            bool isSucceeded = false;
            bool isCanceled = false;
            int total = retryTimeoutMilliSeconds;
            if (retryWaitTimeMilliSeconds <= 0)
            {
                retryWaitTimeMilliSeconds = RETRY_WAIT_TIME;
            }
            // Attempts start only while elapsed time is below the timeout minus one pause. With
            // the defaults (3000 and 200), the last retry begins before 2800 ms, so its pause does
            // not push past the budget.
            total -= retryWaitTimeMilliSeconds;
            if (total < 0)
            {
                total = 0;
            }
            int count = 0;
            Stopwatch stopwatch = Stopwatch.StartNew();
            while (count == 0 || retryTimeoutMilliSeconds < 0 || stopwatch.ElapsedMilliseconds < total)
            {
                // count only ever moves from 0 to 1. The first attempt runs at once, and every
                // later attempt is preceded by the pause.
                if (0 < count)
                {
                    Task.Delay(retryWaitTimeMilliSeconds).Wait();
                }
                isSucceeded = targetMethod();
                if (isSucceeded)
                {
                    break;
                }
                // Cancellation is asked only after a failed attempt.
                isCanceled = cancelMethod();
                if (isCanceled)
                {
                    break;
                }
                if (count < 1)
                {
                    count++;
                }
            }
            // After a plain failure with a positive budget, the method sleeps away the remaining
            // time, so a failing call lasts about the full timeout.
            if (!(isSucceeded || isCanceled) && retryTimeoutMilliSeconds > 0)
            {
                int wait = (int)(retryTimeoutMilliSeconds - stopwatch.ElapsedMilliseconds);
                wait--; // 繰り上がり調整
                if (0 < wait)
                {
                    Task.Delay(wait).Wait();
                }
            }
            stopwatch.Stop();
            return isSucceeded;
        }
    }
}
