/*
 * Adds custom items to a Windows Forms window's system menu through user32 calls, and runs a
 * stored Action when one of those items is chosen. Items added before the form's window handle
 * exists are queued in pending and appended once HandleCreated fires; after that, AddCommand
 * appends straight to the menu handle. Each item's command id is its 1-based position in commands,
 * so OnSysCommand maps a WM_SYSCOMMAND wParam back to its Action by subtracting one. Commands run
 * only when the owning form passes its window messages to HandleMessage.
 */
using System;
using System.Runtime.InteropServices;
using System.Collections.Generic;
using System.Windows.Forms;

namespace AlteNix
{
    public class SystemMenu
    {
        [DllImport("user32.dll", CharSet = CharSet.Auto, SetLastError = true)]
        static extern IntPtr GetSystemMenu(
            IntPtr hWnd,
            bool bRevert);

        [DllImport("user32.dll", CharSet = CharSet.Auto, SetLastError = true)]
        static extern bool AppendMenu(
            IntPtr hMenu,
            int uFlags,
            int uIDNewItem,
            string lpNewItem);

        [DllImport("user32.dll", CharSet = CharSet.Auto, SetLastError = true)]
        static extern bool InsertMenu(
            IntPtr hMenu,
            int uPosition,
            int uFlags,
            int uIDNewItem,
            string lpNewItem);

        const int WM_SYSCOMMAND = 0x0112;
        /// <summary>
        /// Standard Win32 menu-item flags: a plain text item, or a horizontal divider line.
        /// </summary>
        const int MF_STRING = 0x00000;
        const int MF_SEPARATOR = 0x00800;

        Form form;
        /// <summary>
        /// Handle returned by GetSystemMenu. It stays zero until AddPendingCommands runs.
        /// </summary>
        IntPtr hSysMenu;
        /// <summary>
        /// Last id handed out. It is also the upper bound that OnSysCommand accepts.
        /// </summary>
        int commandCount;
        /// <summary>
        /// Entries are added in the same order ids are issued, so the entry for id n sits at index
        /// n - 1.
        /// </summary>
        List<Action> commands = new List<Action>();
        /// <summary>
        /// Items queued while the form has no handle. It is null when nothing is queued or after
        /// the queue has been flushed.
        /// </summary>
        List<CommandEntry> pending;

        class CommandEntry
        {
            int commandId;
            string commandText;
            Action commandAction;
            bool separatorBefore;

            public int GetCommandId()
            {
                return commandId;
            }

            public void SetCommandId(int id)
            {
                commandId = id;
            }

            public string GetCommandText()
            {
                return commandText;
            }

            public void SetCommandText(string text)
            {
                commandText = text;
            }

            public Action GetCommandAction()
            {
                return commandAction;
            }

            public void SetCommandAction(Action action)
            {
                commandAction = action;
            }

            public bool GetSeparatorBefore()
            {
                return separatorBefore;
            }

            public void SetSeparatorBefore(bool separator)
            {
                separatorBefore = separator;
            }
        }

        public SystemMenu(Form form)
        {
            this.form = form;

            // With no handle yet, menu setup waits for HandleCreated. If the handle already
            // exists, the same handler runs at once so that hSysMenu gets filled.
            if (!form.IsHandleCreated)
                form.HandleCreated += OnHandleCreated;
            else
                OnHandleCreated(null, null);
        }

        public void AddCommand(
            string text,
            Action action,
            bool separatorBeforeCommand)
        {
            // Pre-incrementing makes the first id 1, which leaves 0 for the separators that are
            // appended with id 0.
            int id = ++commandCount;

            if (!form.IsHandleCreated)
            {
                if (pending == null)
                {
                    pending = new List<CommandEntry>();
                }

                CommandEntry entry = new CommandEntry();
                entry.SetCommandId(id);
                entry.SetCommandText(text);
                entry.SetCommandAction(action);
                entry.SetSeparatorBefore(separatorBeforeCommand);
                pending.Add(entry);
            }
            else
            {
                // Separator and text item are appended as a pair, so the divider lands directly
                // above this command.
                if (separatorBeforeCommand)
                {
                    AppendMenu(
                        hSysMenu,
                        MF_SEPARATOR,
                        0,
                        string.Empty);
                }

                AppendMenu(
                    hSysMenu,
                    MF_STRING,
                    id,
                    text);
            }

            // The action is recorded on both the queued and the direct path, so its list index
            // stays id minus one.
            commands.Add(action);
        }

        public void HandleMessage(ref Message msg)
        {
            if (msg.Msg == WM_SYSCOMMAND)
                OnSysCommand(ref msg);
        }

        void OnHandleCreated(object sender, EventArgs e)
        {
            // Detaching means a later handle recreation does not call back into this object.
            form.HandleCreated -= OnHandleCreated;
            AddPendingCommands();
        }

        public void AddPendingCommands()
        {
            // Passing false returns the window's current menu for editing rather than resetting it
            // to the default.
            hSysMenu = GetSystemMenu(form.Handle, false);

            if (pending != null)
            {
                foreach (CommandEntry item in pending)
                {
                    if (item.GetSeparatorBefore())
                    {
                        AppendMenu(
                            hSysMenu,
                            MF_SEPARATOR,
                            0,
                            string.Empty);
                    }

                    AppendMenu(
                        hSysMenu,
                        MF_STRING,
                        item.GetCommandId(),
                        item.GetCommandText());
                }

                // Clearing the queue means a second call only refreshes hSysMenu and appends
                // nothing.
                pending = null;
            }
        }

        void OnSysCommand(ref Message m)
        {
            // For example, after three AddCommand calls, a wParam of 3 invokes commands[2], while
            // 0 or 4 does nothing.
            if ((long) m.WParam > 0 && (long) m.WParam <= commandCount)
            {
                commands[(int) m.WParam - 1].Invoke();
            }
        }
    }
}
