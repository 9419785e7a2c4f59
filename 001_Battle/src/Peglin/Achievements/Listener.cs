/*
 * Create builds a T only when the reference is null, keeping one instance across repeated calls;
 * Dispose disposes any held instance and then always resets the reference to default.
 */
using System;

namespace Peglin.Achievements
{
    public static class Listener
    {
        public static void Create<T>(ref T listener) where T : new()
        {
            if (listener == null)
            {
                listener = new T();
            }
        }

        public static void Dispose<T>(ref T listener) where T : IDisposable
        {
            
            if(listener != null)
            {
                listener.Dispose();
            }
            listener = default;
        }
    }
}
