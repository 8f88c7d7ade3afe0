/*
 * Command-line and iteration helpers for Standard: an argument parser that groups values under
 * switches, two command-string splitters, Python-style integer ranges, enumeration adapters, null
 * and empty tests, and swaps. ParseArgs walks its input through Enumerate and deconstructs each
 * IndexValuePair. ReversedRange computes its first value and hands the walk to Range. The iterator
 * methods are lazy and run only as their results are enumerated.
 */
using System.Collections;
using System.Text;

namespace Library
{
    public static partial class Standard
    {
        /// <summary>
        /// Returns a map from each lowercased switch name, without its leading dash, to the values
        /// that followed it. The empty key holds values that belong to no switch, and it is dropped
        /// when it stays empty. Without switchSpecifications, every -name collects the following
        /// values until the next switch, and -- makes everything after it a plain value. With
        /// specifications, each known switch takes exactly its count of following arguments, and an
        /// unknown -name is kept as an ordinary value.
        /// </summary>
        public static Dictionary<string, List<string>> ParseArgs(
            IEnumerable<string> args,
            Dictionary<string, int>? switchSpecifications = null,
            List<string>? excludedSwitches = null,
            bool detectInvalidSwitchesForVarargs = false)
        {
            // int.MaxValue marks an open-ended switch, both here and in switchSpecifications.
            int VARARGS_SIZE = int.MaxValue;
            string DEFAULT_SWITCH_NAME = String.Empty;
            string ARG_NON_SWITCH_NAME = "--";
            const char SINGLE_QUOTE = '\'';
            bool isNonSwitchArgsOnly = false;    // スイッチ指定より後にスイッチとして解釈させないパラメータを挿入する
            string paramSwitch = DEFAULT_SWITCH_NAME;
            int paramSwitchValuesSize = 0;
            Dictionary<string, bool> invalidSwitches = new();
            var switchAndArgsList = new Dictionary<string, List<string>>();

            switchAndArgsList[DEFAULT_SWITCH_NAME] = new List<string>(); // スイッチ指定のない要素
            foreach (var (_, arg) in Enumerate(args))
            {
                if (isNonSwitchArgsOnly)
                {
                    // --以後 = スイッチとして識別しない
                    switchAndArgsList[DEFAULT_SWITCH_NAME].Add(arg);
                    continue;
                }
                // A fixed-count switch is filling its slots, so the argument is taken without any
                // switch check, even if it starts with a dash. Example with {o:1, v:0} and -o
                // out.txt a -v: out.txt fills o and control returns to the empty key, a goes
                // there, and -v gets an empty list. The result is {"":[a], o:[out.txt], v:[]}.
                if (0 < paramSwitchValuesSize && paramSwitchValuesSize < VARARGS_SIZE)
                {
                    // スイッチで指定した個数の引数を取る
                    switchAndArgsList[paramSwitch].Add(arg);
                    paramSwitchValuesSize--;
                    if (paramSwitchValuesSize <= 0)
                    {
                        paramSwitch = DEFAULT_SWITCH_NAME;
                    }
                    continue;
                }
                // -- is special only when no specifications are given; otherwise it goes through
                // the normal switch check.
                if (null == switchSpecifications && arg == ARG_NON_SWITCH_NAME)
                {
                    // スイッチではない値を指定する
                    // -- 以降の引数はスイッチと認識させない
                    isNonSwitchArgsOnly = true;
                    continue;
                }
                bool isSwitch = arg.StartsWith("-");
                if (isSwitch)
                {
                    // スイッチ
                    string paramSwitchNew = arg.Substring(1).ToLower();
                    if (null == switchSpecifications)
                    {
                        paramSwitch = paramSwitchNew;
                        paramSwitchValuesSize = VARARGS_SIZE;
                    }
                    else if (switchSpecifications.ContainsKey(paramSwitchNew))
                    {
                        paramSwitch = paramSwitchNew;
                        paramSwitchValuesSize = switchSpecifications[paramSwitch];
                    }
                    else
                    {
                        // 未定義のスイッチ
                        isSwitch = false;
                        // The unknown switch is recorded for excludedSwitches unless an open-ended
                        // switch is collecting; in that case it is only absorbed as a value.
                        // detectInvalidSwitchesForVarargs records it in that case too.
                        if (detectInvalidSwitchesForVarargs || paramSwitchValuesSize < VARARGS_SIZE)
                        {
                            invalidSwitches[paramSwitchNew] = true;
                        }
                    }
                }
                // Creating the list here makes a switch appear in the result even when it gets no
                // values.
                if (!switchAndArgsList.ContainsKey(paramSwitch))
                {
                    switchAndArgsList[paramSwitch] = new List<string>();
                }
                if (isSwitch)
                {
                    // A switch that takes zero values is complete at once, so later arguments
                    // return to the plain-value key.
                    if (paramSwitchValuesSize == 0)
                    {
                        paramSwitch = DEFAULT_SWITCH_NAME;
                    }
                    continue;
                }
                // スイッチが指定されていないまたは、引数を取らないスイッチの場合、引数として登録する。
                string param = arg;
                // Surrounding single quotes are stripped only when there are no specifications or
                // the current switch is open-ended. This lets a value such as '-x' through without
                // being read as a switch.
                if (null == switchSpecifications || (switchSpecifications.ContainsKey(paramSwitch) && switchSpecifications[paramSwitch] == VARARGS_SIZE))
                {
                    if (1 < param.Length && param.StartsWith(SINGLE_QUOTE) && param.EndsWith(SINGLE_QUOTE))
                    {
                        // 一重引用符で始まり終わる場合、一重引用符を除いて備える
                        param = param.Substring(1, param.Length - 2);
                    }
                }
                switchAndArgsList[paramSwitch].Add(param);
            }
            if (switchAndArgsList.ContainsKey(DEFAULT_SWITCH_NAME) && switchAndArgsList[DEFAULT_SWITCH_NAME].Count == 0)
            {
                // スイッチ指定のない引数がなかった
                switchAndArgsList.Remove(DEFAULT_SWITCH_NAME);
            }
            // The caller's list is cleared and refilled, serving as a second output.
            if (null != excludedSwitches)
            {
                excludedSwitches.Clear();
                if (0 < invalidSwitches.Count)
                {
                    excludedSwitches.AddRange(invalidSwitches.Keys);
                }
            }
            return switchAndArgsList;
        }
        // コマンドライン引数から実行するファイル ( .exe .com など) とその引数を取り出す
        public static string[] SplitExecuteFileNameAndParametersInCommandString(string command)
        {
            // Splits off the program name, with its quotes removed, and returns the rest of the
            // line trimmed as one second element. Example: "C:\Program Files\app.exe" -a b gives
            // [C:\Program Files\app.exe, -a b].
            StringBuilder sb = new StringBuilder();
            int commandParameterIndex = 0;
            bool isInQuartationMark = false;
            command = command.Trim();
            foreach (int n in Range(command.Length))
            {
                // Once a space, tab or closing quote has set the split position, the scan stops. A
                // quote can open anywhere in the first token, so a"b c"d gives the name ab c and
                // the rest d.
                if (0 < commandParameterIndex)
                {
                    break;
                }
                char c = command[n];
                if (isInQuartationMark)
                {
                    // 二重引用符で括られている
                    if (c == '\"')
                    {
                        commandParameterIndex = n + 1;
                        continue;
                    }
                    else
                    {
                        sb.Append(c);
                        continue;
                    }
                }
                switch (c)
                {
                case '\t':
                case ' ':
                    commandParameterIndex = n + 1;
                    continue;
                case '\"':
                    isInQuartationMark = true;
                    continue;
                default:
                    break;
                }
                sb.Append(c);
            }
            var ret = new List<string>();
            var executeFileName = sb.ToString();
            // An empty name, as with a leading "", yields an empty array even when text follows.
            // No separator gives a one-element result.
            if (0 < executeFileName.Length)
            {
                ret.Add(executeFileName);
                if (0 < commandParameterIndex)
                {
                    executeFileName = command.Substring(commandParameterIndex).Trim();
                    if (0 < executeFileName.Length)
                    {
                        ret.Add(executeFileName);
                    }
                }
            }
            return ret.ToArray();
        }

        /// <summary>
        /// States of the SplitCommandString scanner: inside an unquoted token, inside quotes, or
        /// between tokens.
        /// </summary>
        private enum SplitStringStatus
        {
            Raw,
            DoubleQuote,
            Separator,
        }
        /// <summary>
        /// Splits a command line on whitespace, with double-quote grouping; a run of whitespace
        /// counts as one separator. Example: a "b ""c""" d gives a, b "c", d.
        /// </summary>
        public static string[] SplitCommandString(string command)
        {
            var ret = new List<string>();
            var work = new StringBuilder();
            SplitStringStatus st = SplitStringStatus.Raw;
            command = command.Trim();
            for (int i = 0; i < command.Length; i++)
            {
                char c = command[i];
                char cn = i < command.Length - 1 ? command[i + 1] : '\0';
                switch (st)
                {
                case SplitStringStatus.Raw:
                    switch (c)
                    {
                    case '\t':
                    case '\n':
                    case '\r':
                    case ' ':
                        st = SplitStringStatus.Separator;
                        ret.Add(work.ToString());
                        work.Clear();
                        break;
                    case '\"':
                        st = SplitStringStatus.DoubleQuote;
                        break;
                    default:
                        work.Append(c);
                        break;
                    }
                    break;
                case SplitStringStatus.DoubleQuote:
                    if (c == '\"')
                    {
                        switch (cn)
                        {
                        case '\t':
                        case '\n':
                        case '\r':
                        case ' ':
                            // A closing quote followed by whitespace ends the token even when it
                            // is empty, so "" becomes an empty argument.
                            st = SplitStringStatus.Separator;
                            ret.Add(work.ToString());
                            work.Clear();
                            break;
                        // A doubled quote inside quotes adds one quote and skips the second.
                        case '\"':
                            work.Append(c);
                            i++;
                            break;
                        default:
                            // Any other character after a closing quote continues the same token
                            // unquoted, so "ab"cd gives abcd.
                            st = SplitStringStatus.Raw;
                            break;
                        }
                    }
                    else
                    {
                        work.Append(c);
                    }
                    break;
                case SplitStringStatus.Separator:
                    switch (c)
                    {
                    case '\t':
                    case '\n':
                    case '\r':
                    case ' ':
                        break;
                    case '\"':
                        st = SplitStringStatus.DoubleQuote;
                        break;
                    default:
                        st = SplitStringStatus.Raw;
                        work.Append(c);
                        break;
                    }
                    break;
                }
            }
            // The quote check keeps a trailing empty argument such as the "" in x "". An empty
            // command gives an empty array.
            if (0 < work.Length || command.EndsWith('\"'))
            {
                ret.Add(work.ToString());
            }
            return ret.ToArray();
        }

        public static IEnumerable<int> Range(int stop)
        {
            return Range(0, stop);
        }
        public static IEnumerable<int> Range(int start, int stop)
        {
            return Range(start, stop, start < stop ? 1 : -1);
        }
        /// <summary>
        /// Half-open like Python's range: start is included and stop never is. A start equal to
        /// stop, or a step pointing away from stop, yields nothing. Example: Range(5, 0, -2) gives
        /// 5, 3, 1. A zero step throws when enumeration begins.
        /// </summary>
        public static IEnumerable<int> Range(int start, int stop, int step)
        {
            if (step == 0) { throw new Exception("step は 0 以外の整数を指定してください。"); }
            if (start == stop)
            {
                yield break;
            }
            if (start < stop && step < 0)
            {
                yield break;
            }
            if (stop < start && 0 < step)
            {
                yield break;
            }
            Func<int, bool> condition = 0 < step ? a => a < stop : b => stop < b;
            for (int n = start; condition(n); n += step)
            {
                yield return n;
            }
        }

        public static IEnumerable<int> ReversedRange(int stop)
        {
            return ReversedRange(0, stop);
        }
        public static IEnumerable<int> ReversedRange(int start, int stop)
        {
            return ReversedRange(start, stop, start < stop ? 1 : -1);
        }
        /// <summary>
        /// Yields the values of Range(start, stop, step) in reverse order. The last forward value
        /// is stop minus the remainder, or stop minus one step when the division is even. Example:
        /// start 0, stop 10, step 3 gives remainder 1, so Range(9, -1, -3) produces 9, 6, 3, 0. A
        /// zero step fails in the modulo on the call itself.
        /// </summary>
        public static IEnumerable<int> ReversedRange(int start, int stop, int step)
        {
            int remain = (stop - start) % step;
            if (remain == 0)
            {
                remain = step;
            }
            return Range(stop - remain, start - (0 < step ? 1 : -1), step * -1);
        }

        /// <summary>
        /// Calls iterateMethod until sentinelMethod accepts its result; that final value is not
        /// yielded.
        /// </summary>
        public static IEnumerable<T> Iterate<T>(Func<T> iterateMethod, Func<T, bool> sentinelMethod)
        {
            while (true)
            {
                var act = iterateMethod();
                if (sentinelMethod(act))
                {
                    break;
                }
                yield return act;
            }
        }

        /// <summary>
        /// Checks sentinelMethod before each call, so iterateMethod is not called once the sentinel
        /// is true.
        /// </summary>
        public static IEnumerable<T> Iterate<T>(Func<bool> sentinelMethod, Func<T> iterateMethod)
        {
            while (!sentinelMethod())
            {
                yield return iterateMethod();
            }
        }

        /// <summary>
        /// Each element is cast as it is enumerated, and a wrong type throws at that point.
        /// </summary>
        public static IEnumerable<T> Iterate<T>(IEnumerable elements)
        {
            foreach (var element in elements.Cast<T>())
            {
                yield return element;
            }
        }

        /// <summary>
        /// Deconstruct lets callers write foreach (var (i, v) in Enumerate(...)), as ParseArgs
        /// does.
        /// </summary>
        public readonly struct IndexValuePair<T>
        {
            public int Index { get; }
            public T Value { get; }
            public IndexValuePair(int index, T value) => (Index, Value) = (index, value);
            public void Deconstruct(out int index, out T value) => (index, value) = (Index, Value);
        }

        public static IEnumerable<IndexValuePair<T>> Enumerate<T>(IEnumerable<T> elements, int start = 0)
        {
            int i = start;
            foreach (var element in elements)
            {
                yield return new IndexValuePair<T>(i++, element);
            }
        }

        public static IEnumerable<IndexValuePair<T>> Enumerate<T>(IEnumerable elements, int start = 0)
        {
            return Enumerate(elements.Cast<T>(), start);
        }

        public static bool IsNull(object value)
        {
            return null == value;
        }

        /// <summary>
        /// Only null or an empty string count; any other object gives false.
        /// </summary>
        public static bool IsNullOrEmpty(object value)
        {
            if (null == value)
            {
                return true;
            }
            string? a = value as string;
            if (null != a && string.IsNullOrEmpty(a))
            {
                // value が null または "" なので true を返す
                return true;
            }
            return false;
        }

        public static bool IsNullOrWhiteSpace(object value)
        {
            if (null == value)
            {
                return true;
            }
            string? a = value as string;
            if (null != a && string.IsNullOrWhiteSpace(a))
            {
                // value が null または "" または 空白 なので true を返す
                return true;
            }
            return false;
        }
        // 値の交換
        // (変数の値渡しの参照渡しを利用して 変数の値の参照を交換している。)
        // 値の欄に a が入っているものは b が入っている値の欄にあり、
        // b が入っているものは a ... になっている。
        // a,bには、配列の index を使うこともできる
        public static void Swap<T>(ref T a, ref T b)
        {
            T temp = a;
            a = b;
            b = temp;
        }
        /// <summary>
        /// Interlocked.Exchange stores b into a atomically and returns the old a, which is then
        /// assigned to b. Only the store into a is atomic. The same pattern serves the long, float,
        /// double and string overloads.
        /// </summary>
        public static void Swap(ref int a, ref int b)
        {
            b = Interlocked.Exchange(ref a, b);
        }
        public static void Swap(ref long a, ref long b)
        {
            b = Interlocked.Exchange(ref a, b);
        }
        public static void Swap(ref float a, ref float b)
        {
            b = Interlocked.Exchange(ref a, b);
        }
        public static void Swap(ref double a, ref double b)
        {
            b = Interlocked.Exchange(ref a, b);
        }
        public static void Swap(ref string a, ref string b)
        {
            b = Interlocked.Exchange(ref a, b);
        }
    }
}
