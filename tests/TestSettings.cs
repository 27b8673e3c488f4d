using System;
using System.Runtime.CompilerServices;
using System.Windows.Forms;
using Xunit;

// The forms under test share one Mono WinForms driver and the stand-ins share fixed addresses: one test at a time.
[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace MelviVik.Tests
{
    static class UiErrors
    {
        /// <summary>
        /// Mono's WinForms, painting the program's worker-thread dialogs beside the test's forms,
        /// at times fails inside a paint. Unhandled, it would show a modal error dialog, or close
        /// every form, and the run would wait forever; it is written to the output instead.
        /// </summary>
        [ModuleInitializer]
        internal static void WriteOut()
        {
            Application.ThreadException += (sender, e) => Console.WriteLine(e.Exception);
        }
    }
}

namespace System.Runtime.CompilerServices
{
    /// <summary>The compiler's module initializer marker, which .NET Framework 4.8 does not ship.</summary>
    [AttributeUsage(AttributeTargets.Method)]
    sealed class ModuleInitializerAttribute : Attribute
    {
    }
}
