using System;
using System.Collections.Concurrent;
using System.Runtime.InteropServices;
using System.Text;
using Xunit;

// the device stand-in is one per process
[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace Talteto.HWApi.Tests
{
    /// <summary>
    /// Does what an operator would, through the simulation entry of the device stand-in (stubs/HWApi.c).
    /// </summary>
    internal static class Device
    {
        /// <summary>
        /// The calling convention and string marshalling must match the native export. reply is
        /// filled as a C string of at most replySize characters.
        /// </summary>
        [DllImport("HWApi.dll", CallingConvention = CallingConvention.Cdecl)]
        private static extern int HWApiSimulate(string command, StringBuilder reply, int replySize);

        public static string Simulate(string command)
        {
            // Replies longer than this capacity cannot be returned.
            var reply = new StringBuilder(256);
            // A non-zero result fails the test at once, so a misspelled command is never silently
            // ignored.
            Assert.Equal(0, HWApiSimulate(command, reply, reply.Capacity));
            return reply.ToString();
        }
    }

    /// <summary>
    /// Collects the events of a handler and waits for one.
    /// </summary>
    internal class Events<T>
    {
        /// <summary>
        /// A blocking collection lets handlers on device threads hand events to the waiting test
        /// thread.
        /// </summary>
        private readonly BlockingCollection<T> mReceived = new BlockingCollection<T>();

        public void Add(object sender, T e)
        {
            mReceived.Add(e);
        }

        public int Count => mReceived.Count;

        // takes the events that the device had queued before the subscription
        public void Drain()
        {
            T e;
            // Keeps taking until one second passes with no event, so a Drain takes at least one
            // second.
            while (mReceived.TryTake(out e, TimeSpan.FromSeconds(1)))
            {
            }
        }

        public T WaitFor(Func<T, bool> match)
        {
            // One deadline covers the whole wait. Non-matching events are consumed and dropped,
            // and each TryTake waits only for the time left, clamped at 0 because a negative
            // timeout other than -1 ms throws.
            DateTime end = DateTime.Now.AddSeconds(10);
            T e;
            while (mReceived.TryTake(out e, TimeSpan.FromMilliseconds(Math.Max(0, (end - DateTime.Now).TotalMilliseconds))))
            {
                if (match(e))
                {
                    return e;
                }
            }
            // Assert.Fail throws, so the return below it is only there for the compiler.
            Assert.Fail("no matching event within 10 s");
            return e;
        }
    }
}
