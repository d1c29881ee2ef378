/*
 * Sends ready external data subscription attempts on background threads, with a configured number
 * of attempts per thread. Run loads at most threads times attempts-per-thread records and splits
 * them into consecutive chunks. It starts one thread per non-empty chunk with en-US culture and
 * returns without waiting. Each thread loads the attempt's subscription and calls Send, logging
 * failures only when a setting allows it.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Newtonsoft.Json;
using System.Threading;
using EllaTix;

namespace  Belvador
{
    public class ExternalDataSubscriptionRetries
    {
        public void Run()
        {
            try
            {

                int ThreadCount = ExternalSubscriptionTheadCount;
                int EDSCountPerThread = ExternalSubscriptionCountPerThread;

                // With the default settings of 20 threads and 5 attempts per thread, up to 100
                // attempts are loaded.
                List<ExternalDataSubscriptionAttempt> attempts = ExternalDataSubscriptionAttempt.LoadReady(ThreadCount * EDSCountPerThread);
                if (attempts.Count == 0) return;

                // Example with 12 attempts and 5 per thread: the chunks are items 0-4, 5-9 and
                // 10-11, and at i=3 the check 15 > 12 ends the loop. With exactly 10 attempts, i=2
                // builds an empty chunk, which starts no thread, and i=3 ends the loop.
                for (int i = 0; ; i++)
                {
                    if ((i * EDSCountPerThread) > attempts.Count) break;
                    List<ExternalDataSubscriptionAttempt> EdsAttempts = new List<ExternalDataSubscriptionAttempt>();
                    for (int j = 0; j < EDSCountPerThread; j++)
                    {
                        if (attempts.Count <= (j + (i * EDSCountPerThread))) break;
                        EdsAttempts.Add(attempts[j + (i * EDSCountPerThread)]);
                    }
                    if (EdsAttempts.Count > 0)
                    {
                        var t = new Thread(RunAttempts);
                        t.CurrentCulture = System.Globalization.CultureInfo.GetCultureInfo("en-US");
                        t.Start(EdsAttempts);
                    }
                }
            }
            catch (Exception ex)
            {
                ex.Log("ExternalDataSubscriptionRetries.Run - ");
            }
        }


        /// <summary>
        /// Runs on its own thread. An exception from one attempt is caught, so the rest of its
        /// chunk still runs.
        /// </summary>
        void RunAttempts(object attempts)
        {
            List<ExternalDataSubscriptionAttempt> theAttempts = (List<ExternalDataSubscriptionAttempt>)attempts;
            foreach (ExternalDataSubscriptionAttempt attempt in theAttempts)
            {
                try
                {
                    ExternalDataSubscription sub = ExternalDataSubscription.Load(attempt.ExternalDataSubscriptionID);

                    sub.Send(attempt);
                }
                catch (Exception ex)
                {
                    if (LogExternalSubscriptionAsException)
                        ex.Log("ExternalDataSubscription.Send: str:" + attempt.Url);
                }
            }
        }

        /// <summary>
        /// Each of these properties reads its setting again on every access, with the given string
        /// default when the setting is unset.
        /// </summary>
        int ExternalSubscriptionTheadCount
        {
            get { return ConfigData.AppSettings("ExternalSubscriptionTheadCount", "20").ToInt(); }
        }

        int ExternalSubscriptionCountPerThread
        {
            get { return ConfigData.AppSettings("ExternalSubscriptionCountPerThread", "5").ToInt(); }
        }

        bool LogExternalSubscriptionAsException
        {
            get { return ConfigData.AppSettings("LogExternalSubscriptionAsException", "False").ToBool(); }
        }
    }
}
