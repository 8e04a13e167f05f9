using System;
using System.Linq;
using System.Reflection;
using System.Windows.Forms;

namespace EnterpriseApplications.Tests
{
    // Drives an open dialog as a user would: a Windows Forms timer runs each step in turn.
    public static class Ui
    {
        public static void Drive(Func<DialogResult> showDialog, params Action[] steps)
        {
            Exception failure = null;
            int next = 0, ticks = 0;
            Timer timer = new Timer { Interval = 100 };
            timer.Tick += delegate
            {
                // A dialog still open 30 s on is closed, and the test fails.
                if (++ticks == 300) failure = new TimeoutException("The dialog stayed open");
                if (ticks >= 300) foreach (Form f in Application.OpenForms.Cast<Form>().ToArray()) f.Close();
                if (next >= steps.Length) return;
                try { steps[next++](); }
                catch (Exception ex)
                {
                    failure = ex;
                    next = steps.Length;
                    foreach (Form f in Application.OpenForms.Cast<Form>().ToArray()) f.Close();
                }
            };
            timer.Start();
            showDialog();
            timer.Stop();
            timer.Dispose();
            if (failure != null) throw new Exception("A step failed", failure);
        }

        public static T Find<T>(Control parent, string name) where T : Control
        {
            return (T)parent.Controls.Find(name, true).Single();
        }

        // Finds the node by its path of texts, clicking each node on the way as a user opens it.
        public static TreeNode Click(Form form, params string[] path)
        {
            TreeView tree = Find<TreeView>(form, "treeView1");
            TreeNodeCollection nodes = tree.Nodes;
            TreeNode node = null;
            foreach (string text in path)
            {
                node = nodes.Cast<TreeNode>().FirstOrDefault(n => n.Text == text);
                if (node == null) throw new InvalidOperationException("No node " + text + " among " + string.Join(", ", nodes.Cast<TreeNode>().Select(n => n.Text)));
                tree.SelectedNode = node;
                typeof(TreeView).GetMethod("OnNodeMouseClick", BindingFlags.Instance | BindingFlags.NonPublic)
                    .Invoke(tree, new object[] { new TreeNodeMouseClickEventArgs(node, MouseButtons.Left, 1, 0, 0) });
                nodes = node.Nodes;
            }
            return node;
        }

        // Closes the open message box and returns its text.
        public static string CloseMessageBox()
        {
            Form box = Application.OpenForms.Cast<Form>().Single(f => f.GetType().Name == "MessageBoxForm");
            string text = (string)box.GetType().GetField("msgbox_text", BindingFlags.Instance | BindingFlags.NonPublic).GetValue(box);
            box.Close();
            return text;
        }

        public static string[] Texts(TreeNode node)
        {
            return node.Nodes.Cast<TreeNode>().Select(n => n.Text).ToArray();
        }
    }
}
