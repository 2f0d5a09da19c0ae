/*
 * Writes timestamped lines through System.Diagnostics.Trace, each tagged with a kind and the
 * calling method. The public entry, exit, log and exception members all hand their text to Write,
 * which reads frame 2. NoInlining on them and on Write keeps that frame count fixed.
 */
using System;
using System.Diagnostics;
using System.Linq;
using System.Reflection;
using System.Runtime.CompilerServices;

namespace ElreVan.Utilities
{
    /// <summary>
    /// One trace line per call, naming the calling method. Callers carry NoInlining so that the
    /// caller's frame stays on the stack.
    /// </summary>
    public static class Tracer
    {
        [MethodImpl(MethodImplOptions.NoInlining)]
        public static void LogEntrace(params object[] args)
        {
            Write("Enter", Join(args));
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        public static void LogExit(params object[] args)
        {
            Write("Exit", Join(args));
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        public static void Log(string format, params object[] args)
        {
            // With no arguments the format is written as is, so braces in a plain message cannot
            // make string.Format throw.
            Write("Log", args == null || args.Length == 0 ? format : string.Format(format, args));
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        public static void LogException(Exception ex)
        {
            Write("Exception", ex.ToString());
        }

        private static string Join(object[] args)
        {
            // Null arguments print as "null", so ("a", null, 3) gives "a, null, 3".
            return args == null ? string.Empty : string.Join(", ", args.Select(a => a == null ? "null" : a.ToString()));
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        private static void Write(string kind, string text)
        {
            // Frame 0 is this method, 1 the Tracer member, 2 its caller.
            MethodBase caller = new StackFrame(2).GetMethod();
            string name = caller == null ? "?" : caller.DeclaringType.Name + "." + caller.Name;
            Trace.WriteLine(string.Format("{0:HH:mm:ss.fff} {1} {2}: {3}", DateTime.Now, kind, name, text));
        }
    }
}
