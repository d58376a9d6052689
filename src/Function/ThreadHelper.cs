/*
 * Runs an action on a new STA thread and blocks the caller until it ends, for APIs needing a
 * single-threaded apartment; exceptions from the action are swallowed.
 */
using System;
using System.Runtime.CompilerServices;
using System.Threading;

namespace ZenveRo.Function
{
    internal class ThreadHelper
    {
        public static void STAThreadRun(Action action)
        {
            Thread thread = new Thread(() =>
            {
                try
                {
                    action();
                }
                catch
                {
                    // ignore
                }
            });

            thread.SetApartmentState(ApartmentState.STA);
            thread.Start();
            thread.Join();
        }
    }
}
