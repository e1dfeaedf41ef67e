using System;
using System.Collections;
using System.Collections.Generic;
using System.Reflection;
using System.Windows.Forms;
using Xunit;

// The dialog keeps its state in statics and the stand-ins share theirs: one test at a time.
[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace LoggerTests
{
    /// <summary>
    /// Reaches the dialog's private controls and handlers, and answers the windows that a handler
    /// opens, as a user would.
    /// </summary>
    static class Ui
    {
        const BindingFlags Any = BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.Instance | BindingFlags.Static;

        public static T Get<T>(object owner, string name)
        {
            for (Type type = owner.GetType(); type != null; type = type.BaseType)
            {
                FieldInfo field = type.GetField(name, Any);
                if (field != null)
                    return (T)field.GetValue(owner);
            }
            throw new MissingFieldException(owner.GetType().Name, name);
        }

        public static void Set(Type type, string name, object value)
        {
            type.GetField(name, Any).SetValue(null, value);
        }

        /// <summary>Runs a handler as a click or change would: (sender, EventArgs.Empty).</summary>
        public static void Click(Form form, string handler)
        {
            form.GetType().GetMethod(handler, Any).Invoke(form, new object[] { form, EventArgs.Empty });
        }

        /// <summary>Runs the action once the message loop has run for the given time.</summary>
        public static void After(int milliseconds, Action action)
        {
            Timer timer = new Timer();
            timer.Interval = milliseconds;
            timer.Tick += delegate
            {
                timer.Dispose();
                action();
            };
            timer.Start();
        }

        /// <summary>
        /// Runs the action; each message box it opens is read ("caption: text") and closed, and
        /// each file dialog is given the file name and accepted, or cancelled for null.
        /// </summary>
        public static List<string> Answer(Action action, string fileName = null)
        {
            List<string> messages = new List<string>();
            Timer timer = new Timer();
            timer.Interval = 50;
            timer.Tick += delegate
            {
                foreach (Form form in new ArrayList(Application.OpenForms))
                {
                    if (form.GetType().Name == "MessageBoxForm")
                    {
                        messages.Add(form.Text + ": " + Get<string>(form, "msgbox_text"));
                        form.Close();
                    }
                    else if (form.Visible && form.GetType().Name == "DialogForm")
                    {
                        object dialog = Get<object>(form, "owner");
                        if (fileName == null)
                        {
                            Get<Button>(dialog, "cancelButton").PerformClick();
                        }
                        else
                        {
                            Get<ComboBox>(dialog, "fileNameComboBox").Text = fileName;
                            Get<Button>(dialog, "openSaveButton").PerformClick();
                        }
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
                timer.Dispose();
            }
            return messages;
        }
    }
}
