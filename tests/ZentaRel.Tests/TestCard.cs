/*
 * Gives the UI tests a temporary card folder, starts the main window on it and drives WinForms
 * controls through reflection. A test creates a TestCard, writes files into Folder, calls Start,
 * then clicks or edits tree nodes and answers dialogs through Answering and Answer. Pump keeps the
 * message loop running so the window's events and timers run while a test waits. Because
 * HECG_SDCARD is set for the whole process, the assembly attribute keeps tests from running in
 * parallel, since they would otherwise overwrite each other's folder.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Windows.Forms;
using Xunit;
using ZentaRel;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace ZentaRel.Tests
{
    /// <summary>
    /// A card folder for the device stand-in, and the main window started on it as the program
    /// starts it.
    /// </summary>
    public sealed class TestCard : IDisposable
    {
        /// <summary>
        /// A new Guid in "N" format (32 hex digits) gives each instance its own folder under the
        /// temp path.
        /// </summary>
        public readonly string Folder = Path.Combine(Path.GetTempPath(), "zentarel-card-" + Guid.NewGuid().ToString("N"));
        public MainForm Form;

        public TestCard()
        {
            Directory.CreateDirectory(Folder);
            // Process-wide, so the value last set by any TestCard is the one in effect.
            Environment.SetEnvironmentVariable("HECG_SDCARD", Folder);
        }

        /// <summary>Writes a waveform file on the card in the stand-in's layout.</summary>
        public void WriteWaveform(string path, int sampleRate, int count)
        {
            // The ".prd" extension is appended, so path is given without it and may contain
            // subfolders.
            string full = Path.Combine(Folder, path + ".prd");
            Directory.CreateDirectory(Path.GetDirectoryName(full));
            using (var writer = new BinaryWriter(File.Create(full)))
            {
                // Layout is two little-endian ints and then count floats: count 3 gives 4 + 4 + 12
                // = 20 bytes.
                writer.Write(sampleRate);
                writer.Write(count);
                for (int i = 0; i < count; i++) writer.Write((float)Math.Sin(i / 10.0));
            }
        }

        public static string WriteText(string text)
        {
            string path = Path.Combine(Path.GetTempPath(), "zentarel-" + Guid.NewGuid().ToString("N") + ".txt");
            File.WriteAllText(path, text);
            return path;
        }

        public MainForm Start()
        {
            Form = new MainForm();
            Form.Show();
            // Blocks, failing after Pump's timeout, until the form reports Connected.
            Pump(() => Form.Connected);
            return Form;
        }

        public TreeView Tree
        {
            // Reads the non-public treeView field of the FileSystemList singleton.
            get { return Field<TreeView>(ZentaRel.FileSystem.FileSystemList.Instance, "treeView"); }
        }

        public TreeNode Node(string fullPath)
        {
            // Single throws if no node or more than one node has this FullPath, which is joined
            // with the tree's PathSeparator.
            return All(Tree.Nodes).Single(node => node.FullPath == fullPath);
        }

        public static IEnumerable<TreeNode> All(TreeNodeCollection nodes)
        {
            foreach (TreeNode node in nodes)
            {
                yield return node;
                // Depth-first pre-order: each node comes before its children.
                foreach (TreeNode child in All(node.Nodes)) yield return child;
            }
        }

        /// <summary>Clicks a node as a user does.</summary>
        public void Click(TreeNode node)
        {
            // Invokes the protected handler directly, raising NodeMouseClick at point (0, 0) with
            // one left click.
            Call(Tree, "OnNodeMouseClick", new TreeNodeMouseClickEventArgs(node, MouseButtons.Left, 1, 0, 0));
        }

        /// <summary>Edits a node's label as a user does.</summary>
        public void Edit(TreeNode node, string text)
        {
            node.BeginEdit();
            Field<TextBox>(Tree, "edit_text_box").Text = text;
            // EndEdit with cancel false commits the typed text as the new label.
            node.EndEdit(false);
        }

        public static void Pump(Func<bool> until, int milliseconds = 10000)
        {
            DateTime end = DateTime.Now.AddMilliseconds(milliseconds);
            while (!until())
            {
                // Fails the test rather than looping forever; with the default 10000 ms and 10 ms
                // sleeps that is about 1000 passes.
                Assert.True(DateTime.Now < end, "timed out");
                Application.DoEvents();
                System.Threading.Thread.Sleep(10);
            }
        }

        /// <summary>
        /// Runs the action while every dialog that opens is handed to answer; returns the captions
        /// of the message boxes seen.
        /// </summary>
        public static List<string> Answering(Action action, Action<Form> answer)
        {
            var seen = new List<Form>();
            // A Forms timer ticks on the UI thread, so it still fires inside the nested message
            // loop of a modal dialog that action opens.
            var timer = new Timer { Interval = 50 };
            timer.Tick += (s, e) =>
            {
                // ToList copies the matches before answer runs, since answering can close forms
                // and change OpenForms; seen keeps each dialog from being answered twice.
                foreach (Form form in Application.OpenForms.Cast<Form>().Where(f => f.Modal && !seen.Contains(f)).ToList())
                {
                    seen.Add(form);
                    answer(form);
                }
            };
            timer.Start();
            try
            {
                action();
            }
            finally
            {
                // Disposed in finally so the timer stops even when action throws.
                timer.Dispose();
            }
            return seen.Where(f => f.GetType().Name == "MessageBoxForm").Select(f => f.Text).ToList();
        }

        /// <summary>Answers a message box with the given result, or a file dialog with the file.</summary>
        public static Action<Form> Answer(DialogResult result, string file = null)
        {
            return form =>
            {
                if (form.GetType().Name == "MessageBoxForm")
                {
                    // Setting DialogResult on a modal form closes it.
                    form.DialogResult = result;
                    return;
                }
                object dialog = Field<object>(form, "owner");
                if (dialog is FileDialog)
                {
                    Field<ComboBox>(dialog, "fileNameComboBox").Text = file;
                    // Call passes null and EventArgs.Empty as the handler's two arguments.
                    Call(dialog, "OnClickOpenSaveButton", null, EventArgs.Empty);
                }
            };
        }

        public static T Field<T>(object target, string name)
        {
            // Walks up the base types because non-public fields of a base class are not found
            // through the derived type.
            for (Type type = target.GetType(); type != null; type = type.BaseType)
            {
                FieldInfo field = type.GetField(name, BindingFlags.Instance | BindingFlags.NonPublic | BindingFlags.Public);
                if (field != null) return (T)field.GetValue(target);
            }
            // Missing fields give default(T), null for reference types; a found field of another
            // type throws InvalidCastException.
            return default(T);
        }

        public static void SetField(object target, string name, object value)
        {
            // Looks only at the runtime type itself and only at non-public fields.
            target.GetType().GetField(name, BindingFlags.Instance | BindingFlags.NonPublic).SetValue(target, value);
        }

        public static object Call(object target, string name, params object[] args)
        {
            for (Type type = target.GetType(); type != null; type = type.BaseType)
            {
                // DeclaredOnly checks one class at a time, so the most derived declaration wins;
                // overloads at one level make GetMethod throw.
                MethodInfo method = type.GetMethod(name, BindingFlags.Instance | BindingFlags.NonPublic | BindingFlags.Public | BindingFlags.DeclaredOnly);
                if (method != null) return method.Invoke(target, args);
            }
            throw new MissingMethodException(name);
        }

        public void Dispose()
        {
            if (Form != null) Form.Close();
            Directory.Delete(Folder, true);
        }
    }
}
