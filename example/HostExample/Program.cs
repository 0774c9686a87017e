// Stand-in for the desktop host program, which loads eJudgeController over COM: it creates the
// library's classes by ProgId, prints every eJudgeCommAPI event, and runs one command a line
// from standard input on its main window's UI thread, as the host's COM calls run.
using System;
using System.Globalization;
using System.Linq;
using System.Linq.Expressions;
using System.Reflection;
using System.Runtime.InteropServices;
using System.Threading;
using System.Windows.Forms;
using eJudgeController;

namespace HostExample
{
    /// <summary>
    /// Creates the library's four classes, prints every event the first one raises, and reads
    /// commands on a background thread. Each command is handed to the main window's thread to run.
    /// </summary>
    internal static class Program
    {
        private static Form _mainWindow;
        /// <summary>
        /// Index 0 is the eJudgeCommAPI object, which RunCommand uses when a command names no
        /// class. The other objects are found by their short type name.
        /// </summary>
        private static object[] _objects;

        [STAThread]
        private static void Main()
        {
            Application.EnableVisualStyles();
            _mainWindow = new Form { Text = "Host example", Width = 360, Height = 120 };
            // Each ProgId is the class name prefixed with "eJudgeController.". If any name has no
            // matching class, First throws and startup stops before the window is shown.
            _objects = new[] { "eJudgeCommAPI", "JudgePanelBuilder", "JudgeAnalyzer", "NetworkAnalyzer" }
                .Select(name => CreateByProgId("eJudgeController." + name)).ToArray();
            PrintEvents(_objects[0]);

            // The window handle must exist before the first command asks for it.
            _mainWindow.Load += (s, e) => new Thread(ReadCommands) { IsBackground = true }.Start();
            Application.Run(_mainWindow);
        }

        private static object CreateByProgId(string progId)
        {
            // Only the assembly that holds eJudgeCommAPI is searched. Activator creates the
            // managed type directly from its parameterless constructor, without going through COM
            // registration.
            Type type = typeof(eJudgeCommAPI).Assembly.GetTypes()
                .First(t => t.GetCustomAttribute<ProgIdAttribute>()?.Value == progId);
            return Activator.CreateInstance(type);
        }

        // One handler for each event, printing its name and arguments on whichever thread raises it.
        private static void PrintEvents(object source)
        {
            MethodInfo print = typeof(Program).GetMethod(nameof(PrintEvent), BindingFlags.NonPublic | BindingFlags.Static);
            foreach (EventInfo ev in source.GetType().GetEvents())
            {
                // The lambda copies the parameter list of the delegate's Invoke method, so one
                // builder fits any event type. For example, a handler type taking (string a, int
                // b) becomes (a, b) => PrintEvent(eventName, new object[] { a, b }).
                ParameterExpression[] args = ev.EventHandlerType.GetMethod("Invoke").GetParameters()
                    .Select(p => Expression.Parameter(p.ParameterType, p.Name)).ToArray();
                Expression body = Expression.Call(print, Expression.Constant(ev.Name),
                    Expression.NewArrayInit(typeof(object), args.Select(a => Expression.Convert(a, typeof(object)))));
                ev.AddEventHandler(source, Expression.Lambda(ev.EventHandlerType, body, args).Compile());
            }
        }

        private static void PrintEvent(string name, object[] args)
        {
            // Prints a line such as "Name(x, 3)". A null argument prints as nothing, because
            // Convert.ToString of null gives an empty string.
            Console.WriteLine(name + "(" + string.Join(", ", args.Select(Format)) + ")");
        }

        private static string Format(object value)
        {
            // The invariant culture keeps number formatting the same on every machine, for example
            // 9.5 rather than 9,5.
            return Convert.ToString(value, CultureInfo.InvariantCulture);
        }

        private static void ReadCommands()
        {
            string line;
            // The end of input stops the reading only; the window stays until it is closed.
            while ((line = Console.ReadLine()) != null)
            {
                if (line.Trim() == "exit")
                {
                    // The window is closed through Invoke because controls may only be touched on
                    // the thread that created them. Closing the window ends Application.Run.
                    _mainWindow.Invoke(new Action(_mainWindow.Close));
                    return;
                }
                if (line.Trim().Length > 0)
                {
                    // Invoke waits until the command has finished, so commands run one at a time
                    // in input order. Because of that wait, the lambda's captured line cannot
                    // change before it is used.
                    _mainWindow.Invoke(new Action(() => RunCommand(line)));
                }
            }
        }

        // "Member|arg|arg" calls eJudgeCommAPI; "JudgeAnalyzer.Member|arg" (likewise the other
        // classes) calls that object. The vb6Hwnd argument is the main window's handle.
        private static void RunCommand(string line)
        {
            // For example, "JudgeAnalyzer.Foo|3|x" gives the target whose type name is
            // JudgeAnalyzer, the member "Foo" and the arguments ["3", "x"]. A leading dot (dot =
            // 0) is not treated as a class prefix.
            string[] parts = line.Split('|');
            string member = parts[0].Trim();
            object target = _objects[0];
            int dot = member.IndexOf('.');
            if (dot > 0)
            {
                target = _objects.FirstOrDefault(o => o.GetType().Name == member.Substring(0, dot));
                member = member.Substring(dot + 1);
            }
            string[] args = parts.Skip(1).ToArray();
            try
            {
                if (target == null)
                {
                    throw new ArgumentException("unknown class in " + parts[0]);
                }
                // Takes the first public method with this name whose parameter count, not counting
                // vb6Hwnd, equals the number of text arguments. Overloads with the same count are
                // not told apart.
                MethodInfo method = target.GetType().GetMethods()
                    .FirstOrDefault(m => m.Name == member && m.GetParameters().Count(p => p.Name != "vb6Hwnd") == args.Length);
                PropertyInfo property = target.GetType().GetProperty(member);
                object result;
                if (method != null)
                {
                    int next = 0;
                    // A vb6Hwnd parameter gets the window handle as an Int32. Every other
                    // parameter takes the next text argument converted to its type, so "3" becomes
                    // 3 and "True" becomes true. A value that cannot be converted throws and is
                    // reported below.
                    object[] values = method.GetParameters().Select(p => p.Name == "vb6Hwnd"
                        ? _mainWindow.Handle.ToInt32()
                        : Convert.ChangeType(args[next++], p.ParameterType, CultureInfo.InvariantCulture)).ToArray();
                    result = method.Invoke(target, values);
                    // A void method prints nothing when it succeeds.
                    if (method.ReturnType == typeof(void))
                    {
                        return;
                    }
                }
                else if (property != null && args.Length == 0)
                {
                    result = property.GetValue(target);
                }
                else
                {
                    throw new ArgumentException($"no member {member} taking {args.Length} argument(s)");
                }
                // A null result prints as "= " alone.
                Console.WriteLine("= " + Format(result));
            }
            catch (Exception ex)
            {
                // Exceptions thrown inside the called member arrive wrapped in
                // TargetInvocationException, so the inner one is unwrapped to show its own
                // message.
                Exception cause = ex is TargetInvocationException ? ex.InnerException : ex;
                Console.WriteLine("error: " + cause.Message);
            }
        }
    }
}
