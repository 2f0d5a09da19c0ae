using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using System.Threading;
using System.Windows.Forms;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace InstallWindowsService.Tests
{
    /// <summary>
    /// Reaches the private parts of the forms, and answers the dialogs they open.
    /// </summary>
    public static class Ui
    {
        private const BindingFlags Any = BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.Instance | BindingFlags.Static;

        public static T Get<T>(object owner, string field)
        {
            return (T)owner.GetType().GetField(field, Any).GetValue(owner);
        }

        public static object Call(object owner, string method, params object[] args)
        {
            return owner.GetType().GetMethod(method, Any).Invoke(owner, args);
        }

        /// <summary>
        /// Runs the action; each message box shown meanwhile is closed and its text returned, any
        /// other modal dialog is handed to answer.
        /// </summary>
        public static List<string> Run(Action action, Action<Form> answer = null)
        {
            List<string> texts = new List<string>();
            System.Windows.Forms.Timer timer = new System.Windows.Forms.Timer { Interval = 200 };
            timer.Tick += (s, e) =>
            {
                foreach (Form form in Application.OpenForms.Cast<Form>().ToList())
                {
                    if (form.GetType().Name == "MessageBoxForm")
                    {
                        texts.Add(Get<string>(form, "msgbox_text"));
                        form.Close();
                    }
                    else if (form.Modal && answer != null)
                    {
                        answer(form);
                    }
                }
            };
            timer.Start();
            try
            {
                action();
            }
            finally
            {
                timer.Stop();
            }
            return texts;
        }

        /// <summary>
        /// Keeps the message loop going until the condition holds; message boxes are closed and
        /// their texts added to texts.
        /// </summary>
        public static bool WaitFor(Func<bool> condition, int seconds, List<string> texts = null)
        {
            DateTime end = DateTime.Now.AddSeconds(seconds);
            List<string> shown = Run(() =>
            {
                while (!condition() && DateTime.Now < end)
                {
                    Application.DoEvents();
                    Thread.Sleep(50);
                }
            });
            if (texts != null)
                texts.AddRange(shown);
            return condition();
        }
    }
}
