using System.Reflection;
using System.Windows.Forms;
using CellQA4MI;
using Xunit;

// The program keeps its state in static fields: tests run one at a time.
[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace CellQA4MI.Tests
{
    /// <summary>
    /// Reaches the form's private controls and fields by name, as its own handlers do.
    /// </summary>
    static class FormDriver
    {
        const BindingFlags Any = BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.Instance | BindingFlags.Static;

        public static T Get<T>(this frmCellQA4MIViewer form, string name)
        {
            return (T)typeof(frmCellQA4MIViewer).GetField(name, Any).GetValue(form);
        }

        public static Button Button(this frmCellQA4MIViewer form, string name)
        {
            return form.Get<Button>(name);
        }
    }
}
