using System;
using System.Collections;
using System.Collections.Generic;
using System.Drawing;
using System.Drawing.Imaging;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Windows.Forms;
using CellQA4MI;
using Xunit;

// The program keeps its state in static fields: tests run one at a time.
[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace CellQA4MI.Tests
{
    /// <summary>
    /// Reaches the form's private controls, fields, methods and shared results by name, as its
    /// own handlers do.
    /// </summary>
    static class FormDriver
    {
        const BindingFlags Any = BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.Instance | BindingFlags.Static;

        public static T Get<T>(this frmCellQA4MIViewer form, string name)
        {
            return (T)typeof(frmCellQA4MIViewer).GetField(name, Any).GetValue(form);
        }

        public static void Set(this frmCellQA4MIViewer form, string name, object value)
        {
            typeof(frmCellQA4MIViewer).GetField(name, Any).SetValue(form, value);
        }

        public static Button Button(this frmCellQA4MIViewer form, string name)
        {
            return form.Get<Button>(name);
        }

        public static ToolStripMenuItem Menu(this frmCellQA4MIViewer form, string name)
        {
            return form.Get<ToolStripMenuItem>(name + "ToolStripMenuItem");
        }

        public static object Call(this frmCellQA4MIViewer form, string name, params object[] args)
        {
            MethodInfo method = typeof(frmCellQA4MIViewer).GetMethods(Any).Single(m => m.Name == name && m.GetParameters().Length == args.Length);
            try
            {
                return method.Invoke(form, args);
            }
            catch (TargetInvocationException e)
            {
                throw e.InnerException;
            }
        }

        /// <summary>A property of one of the form's shared result classes, e.g. waterShedResultGlobal.focusPlane.</summary>
        public static T Global<T>(string holder, string name)
        {
            return (T)typeof(frmCellQA4MIViewer).GetNestedType(holder, Any).GetProperty(name, Any).GetValue(null);
        }

        public static void SetGlobal(string holder, string name, object value)
        {
            typeof(frmCellQA4MIViewer).GetNestedType(holder, Any).GetProperty(name, Any).SetValue(null, value);
        }

        /// <summary>The measures of the last analysis, one per cell in label order.</summary>
        public static List<object> Measures()
        {
            return Global<IEnumerable>("globalDataMeasures", "arrayDataMeasures").Cast<object>().ToList();
        }

        public static T Measure<T>(object measure, string field)
        {
            return (T)measure.GetType().GetField(field).GetValue(measure);
        }

        public static string StackPath(string name)
        {
            return Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "stacks", name);
        }

        /// <summary>
        /// Leaves the form as Select Data leaves it once its dialog returned this stack.
        /// </summary>
        public static void LoadStack(this frmCellQA4MIViewer form, string file)
        {
            SetGlobal("bmpResultGlobal", "bmpReResult", null);
            SetGlobal("fileNames", "filenames", null);
            form.Get<OpenFileDialog>("ofdOpenData").FileName = file;
            PictureBox picture = form.Get<PictureBox>("picShowData");
            picture.Image = Image.FromFile(file);
            Bitmap bitmap = new Bitmap(file);
            form.Set("objBitmap", bitmap);
            SetGlobal("objectBitmapGlobal", "objectBitmap", bitmap);
            form.Set("currentImage", picture.Image);
            form.Set("xydim", bitmap.Size);
            FrameDimension dimension = new FrameDimension(bitmap.FrameDimensionsList[0]);
            form.Set("dimension", dimension);
            form.Set("frameCount", bitmap.GetFrameCount(dimension));
            form.Set("frameIndex", 0);
            form.Set("wasMainDoubleClick", false);
            form.Text = "GARRILIN Acca - File: " + file + " (1/" + bitmap.GetFrameCount(dimension) + ")";
            form.Button("btnAnalyze").Enabled = true;
            form.Button("btnBack").Enabled = true;
            form.Button("btnForward").Enabled = true;
            form.Button("btnBatch").Enabled = false;
        }

        /// <summary>A main window shown as Program shows it, with the stack loaded.</summary>
        public static frmCellQA4MIViewer MainWindow(string stack)
        {
            frmCellQA4MIViewer form = new frmCellQA4MIViewer();
            form.Show();
            if (stack != null)
            {
                form.LoadStack(StackPath(stack));
            }
            return form;
        }

        /// <summary>Runs Analyze Data on the loaded stack and returns the result window it opens.</summary>
        public static frmCellQA4MIViewer Analyze(this frmCellQA4MIViewer form)
        {
            List<Form> before = Application.OpenForms.Cast<Form>().ToList();
            form.Button("btnAnalyze").PerformClick();
            return Application.OpenForms.OfType<frmCellQA4MIViewer>().Except(before).LastOrDefault() as frmCellQA4MIViewer;
        }

        public static void CloseAllForms()
        {
            foreach (Form open in Application.OpenForms.Cast<Form>().ToList())
            {
                open.Dispose();
            }
        }

        public static MouseEventArgs Mouse(int x, int y, MouseButtons button = MouseButtons.Left, int clicks = 1)
        {
            return new MouseEventArgs(button, clicks, x, y, 0);
        }
    }

    /// <summary>
    /// Answers every message box shown while it lives, as a user would, and keeps their texts.
    /// The text is read from Mono's message box form.
    /// </summary>
    sealed class MessageBoxes : IDisposable
    {
        private readonly Timer timer = new Timer { Interval = 50 };
        public readonly List<string> Texts = new List<string>();

        public MessageBoxes(DialogResult answer = DialogResult.OK)
        {
            timer.Tick += (sender, e) =>
            {
                foreach (Form box in Application.OpenForms.Cast<Form>().Where(f => f.GetType().Name == "MessageBoxForm" && f.Visible).ToList())
                {
                    FieldInfo text = box.GetType().GetField("msgbox_text", BindingFlags.NonPublic | BindingFlags.Instance);
                    Texts.Add(text == null ? box.Text : (string)text.GetValue(box));
                    box.DialogResult = answer;
                }
            };
            timer.Start();
        }

        public void Dispose()
        {
            timer.Dispose();
        }
    }

    /// <summary>
    /// Answers the open and save dialogs shown while it lives with the given file names in turn,
    /// as a user types a name and presses the dialog's button. Mono's dialog form knows its owner.
    /// </summary>
    sealed class FileDialogs : IDisposable
    {
        private const BindingFlags Private = BindingFlags.NonPublic | BindingFlags.Instance;
        private readonly Timer timer = new Timer { Interval = 200 };

        public FileDialogs(params string[] answers)
        {
            Queue<string> names = new Queue<string>(answers);
            timer.Tick += (sender, e) =>
            {
                Form form = Application.OpenForms.Cast<Form>().FirstOrDefault(f => f.GetType().Name == "DialogForm" && f.Visible);
                if (form == null || names.Count == 0)
                {
                    return;
                }
                object dialog = form.GetType().GetField("owner", Private).GetValue(form);
                ((ComboBox)typeof(FileDialog).GetField("fileNameComboBox", Private).GetValue(dialog)).Text = names.Dequeue();
                ((Button)typeof(FileDialog).GetField("openSaveButton", Private).GetValue(dialog)).PerformClick();
            };
            timer.Start();
        }

        public void Dispose()
        {
            timer.Dispose();
        }
    }
}
