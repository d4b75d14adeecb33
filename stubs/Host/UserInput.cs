// Stands in for the phone's user: while the host runs, each line on its standard input is one
// action on the shown screen, run on the main thread as the stand-in's touch screen reports it
// (README lists the commands). A wrong line is answered with one line and changes nothing.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Threading;
using AndroidHost;
using Xamarin.Forms;

namespace Host
{
    public static class UserInput
    {
        private const string Usage = "commands: tap TEXT, type N TEXT, pick N ITEM, switch N on|off, swipe N up|down, back, answer TEXT, calibrator REGISTER VALUE, wait TEXT, sleep SECONDS, quit";

        /// <summary>
        /// Reads the lines on a thread of its own; at the end of the input the host runs on.
        /// </summary>
        public static void Start(HostSession session, TextReader input)
        {
            new Thread(() =>
            {
                // What "wait" looks for is printed after the last action.
                int mark = 0;
                string line;
                while ((line = input.ReadLine()) != null)
                {
                    string[] words = line.Trim().Split(' ', 2);
                    string rest = words.Length > 1 ? words[1].Trim() : "";
                    if (words[0] == "")
                        continue;
                    if (words[0] != "wait" && words[0] != "sleep")
                        mark = Screen.Lines.Length;
                    string error;
                    try
                    {
                        error = Run(session, words[0], rest, mark);
                    }
                    catch (Exception e)
                    {
                        error = null;
                        Screen.Print("CRASH " + e);
                    }
                    if (error != null)
                        Screen.Print("INPUT " + line.Trim() + ": " + error);
                }
            }) { Name = "input", IsBackground = true }.Start();
        }

        /// <summary>
        /// Runs one command; returns why it cannot, or null.
        /// </summary>
        private static string Run(HostSession session, string command, string rest, int mark)
        {
            string[] args = rest.Split(' ', 2, StringSplitOptions.RemoveEmptyEntries);
            string arg = args.Length > 1 ? args[1].Trim() : "";
            int.TryParse(args.FirstOrDefault(), out int n);
            switch (command)
            {
                case "tap":
                    return rest == "" ? Usage : Touching(session, () => Tap(rest));
                case "type":
                    return Touching(session, () => On<Entry>("entry", n, entry => Touch.Type(entry, arg)));
                case "pick":
                    return Touching(session, () => On<Picker>("picker", n, picker =>
                    {
                        if (!picker.Items.Contains(arg))
                            return "the picker has " + string.Join(", ", picker.Items);
                        Touch.Pick(picker, picker.Items.IndexOf(arg));
                        return null;
                    }));
                case "switch":
                    if (arg != "on" && arg != "off")
                        return Usage;
                    return Touching(session, () => On<Switch>("switch", n, toggle => Touch.Toggle(toggle, arg == "on")));
                case "swipe":
                    if (arg != "up" && arg != "down")
                        return Usage;
                    return Touching(session, () => On<Label>("digit", n, digit => Touch.Pan(digit, arg == "up" ? -40 : 40)));
                case "back":
                    return Touching(session, () =>
                    {
                        Touch.Back();
                        return null;
                    });
                case "answer":
                    if (rest == "")
                        return Usage;
                    // Yes and No answer an alert; any other text is an action sheet's button.
                    string answer = rest.ToLowerInvariant();
                    if (answer == "yes" || answer == "no")
                        lock (Phone.AlertAnswers)
                            Phone.AlertAnswers.Enqueue(answer == "yes");
                    else
                        lock (Phone.ActionSheetAnswers)
                            Phone.ActionSheetAnswers.Enqueue(rest);
                    return null;
                case "calibrator":
                    return Signal(session.Radio.Connected ?? session.Calibrators[0], args.FirstOrDefault(), arg);
                case "wait":
                    if (rest == "")
                        return Usage;
                    return Screen.WaitFor(line => line.Contains(rest), 20000, mark) ? null : "not shown in 20 s";
                case "sleep":
                    if (!double.TryParse(rest, NumberStyles.Float, CultureInfo.InvariantCulture, out double seconds) || seconds < 0)
                        return Usage;
                    Thread.Sleep(TimeSpan.FromSeconds(seconds));
                    return null;
                case "quit":
                    Environment.Exit(0);
                    return null;
                default:
                    return Usage;
            }
        }

        /// <summary>
        /// The waiter is a modal progress dialog: it takes the touches and the back key, so a
        /// touch waits (up to 20 s) until no waiter is shown, as the user would; then it runs on
        /// the main thread.
        /// </summary>
        private static string Touching(HostSession session, Func<string> touch)
        {
            DateTime end = DateTime.UtcNow.AddSeconds(20);
            while (true)
            {
                bool covered = false;
                string error = MainThread.Invoke(() => (covered = session.Waiter.IsShown) ? null : touch());
                if (!covered)
                    return error;
                if (DateTime.UtcNow > end)
                    return "the waiter covers the screen";
                Thread.Sleep(100);
            }
        }

        /// <summary>
        /// The first thing on the screen (the shown page, then the side menu while no dialog
        /// covers it) that a tap acts on and that shows the text: the whole text, else a part.
        /// </summary>
        private static string Tap(string text)
        {
            List<Shown> things = Screen.Things(MainThread.ShownPage);
            Page main = Application.Current.MainPage;
            if (main is MasterDetailPage root && main.Navigation.ModalStack.Count == 0)
                things.AddRange(Screen.Things(root.Master));
            // A part of a text only where no thing shows the whole text.
            bool whole = things.Any(thing => thing.Text == text);
            Shown hit = things.FirstOrDefault(thing => thing.Tap != null && (whole ? thing.Text == text : thing.Text.Contains(text)));
            if (hit == null)
                return "nothing to tap shows it";
            hit.Tap();
            return null;
        }

        /// <summary>
        /// Acts on the shown page's thing numbered N of its kind ("entry 2").
        /// </summary>
        private static string On<T>(string kind, int n, Func<T, string> act) where T : Element
        {
            return MainThread.Invoke(() =>
            {
                T element = Screen.Things(MainThread.ShownPage).Where(thing => thing.Kind == kind + " " + n).Select(thing => thing.Element).OfType<T>().FirstOrDefault();
                return element == null ? "the screen shows no " + kind + " " + n : act(element);
            });
        }

        private static string On<T>(string kind, int n, Action<T> act) where T : Element
        {
            return On<T>(kind, n, element =>
            {
                act(element);
                return (string)null;
            });
        }

        /// <summary>
        /// Writes the calibrator's register image: a value with a decimal point is a float over
        /// two registers, else one register.
        /// </summary>
        private static string Signal(Calibrator calibrator, string register, string value)
        {
            if (!int.TryParse(register, out int reg))
                reg = -1;
            bool isFloat = value.Contains('.');
            if (reg < 0 || reg + (isFloat ? 1 : 0) >= Calibrator.IMAGE_SIZE)
                return "no register " + register;
            if (isFloat && float.TryParse(value, NumberStyles.Float, CultureInfo.InvariantCulture, out float f))
                calibrator.SetFloat(reg, f);
            else if (!isFloat && short.TryParse(value, out short s))
                calibrator.SetRegister(reg, (ushort)s);
            else if (!isFloat && ushort.TryParse(value, out ushort u))
                calibrator.SetRegister(reg, u);
            else
                return "not a value: " + value;
            return null;
        }
    }
}
