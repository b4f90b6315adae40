/*
 * Parses by recursive descent and computes as it reads, with one method per precedence level:
 * ParseSum for + and -, ParseProduct for * / %, ParseUnary for signs and ^, and ParsePrimary for
 * numbers, parentheses and calls. Each level calls the next, so tighter operators bind first. All
 * levels share _text and _pos, which Eval resets, so one instance must finish one formula before
 * starting another. Values stay double until Eval narrows the result to float.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;

namespace Questionnaire.Core.Helper
{
    // Evaluates the arithmetic of a Formula question once QuestionModel has put the source answers in place of
    // their {qq_Id} marks, e.g. "(12.5+3)*2/-4". Numbers (with decimals and exponents), + - * / % ^, unary signs,
    // parentheses and the functions abs, sqrt, round, floor, ceiling, min, max, pow. Bad input throws FormatException.
    public class StringToFormula
    {
        private string _text;
        private int _pos;

        /// <summary>
        /// Null is read as "", which throws "Number expected at 0". After the outer sum, anything
        /// left except spaces throws: "2 3" stops after 2 and fails with "Unexpected '3' at 2".
        /// </summary>
        public float Eval(string formula)
        {
            _text = formula ?? string.Empty;
            _pos = 0;
            var value = ParseSum();
            SkipSpaces();
            if (_pos < _text.Length)
            {
                throw new FormatException($"Unexpected '{_text[_pos]}' at {_pos} in formula '{_text}'");
            }
            // Division by zero raises no exception: "1/0" returns float infinity and "0/0" returns
            // NaN. After the cast, results keep about seven significant digits.
            return (float)value;
        }

        /// <summary>
        /// Each term folds into the running value, so the operators are left-associative: "10-4-3"
        /// is (10-4)-3 = 3.
        /// </summary>
        private double ParseSum()
        {
            var value = ParseProduct();
            while (true)
            {
                if (Accept('+'))
                {
                    value += ParseProduct();
                }
                else if (Accept('-'))
                {
                    value -= ParseProduct();
                }
                else
                {
                    return value;
                }
            }
        }

        /// <summary>
        /// % is the C# remainder, which takes the sign of the dividend, so "-7%3" gives -1.
        /// </summary>
        private double ParseProduct()
        {
            var value = ParseUnary();
            while (true)
            {
                if (Accept('*'))
                {
                    value *= ParseUnary();
                }
                else if (Accept('/'))
                {
                    value /= ParseUnary();
                }
                else if (Accept('%'))
                {
                    value %= ParseUnary();
                }
                else
                {
                    return value;
                }
            }
        }

        /// <summary>
        /// '^' is read after the primary but before an outer sign is applied, so "-2^2" is -(2^2) =
        /// -4. Its exponent goes through ParseUnary again, which makes "2^3^2" right-associative
        /// (2^9 = 512) and lets "2^-1" give 0.5.
        /// </summary>
        private double ParseUnary()
        {
            if (Accept('-'))
            {
                return -ParseUnary();
            }
            if (Accept('+'))
            {
                return ParseUnary();
            }
            var value = ParsePrimary();
            return Accept('^') ? Math.Pow(value, ParseUnary()) : value;
        }

        private double ParsePrimary()
        {
            SkipSpaces();
            if (Accept('('))
            {
                var inner = ParseSum();
                Expect(')');
                return inner;
            }
            var start = _pos;
            // A run of letters is a function name, lowered so that "ABS" matches abs. A bare word
            // such as "x" then fails with "'(' expected".
            if (_pos < _text.Length && char.IsLetter(_text[_pos]))
            {
                while (_pos < _text.Length && char.IsLetter(_text[_pos]))
                {
                    _pos++;
                }
                return CallFunction(_text.Substring(start, _pos - start).ToLowerInvariant());
            }
            // Digits and dots are taken without checking their order, so "1.2.3" or a lone "."
            // reaches double.Parse and throws FormatException there.
            while (_pos < _text.Length && (char.IsDigit(_text[_pos]) || _text[_pos] == '.'))
            {
                _pos++;
            }
            // An e counts as an exponent only after at least one digit or dot. "1.5e-3" reads as
            // 0.0015, while "2e" and "2e+" have no exponent digits and throw "Bad exponent".
            if (_pos > start && _pos < _text.Length && (_text[_pos] == 'e' || _text[_pos] == 'E'))
            {
                var mark = ++_pos;
                if (_pos < _text.Length && (_text[_pos] == '+' || _text[_pos] == '-'))
                {
                    _pos++;
                }
                while (_pos < _text.Length && char.IsDigit(_text[_pos]))
                {
                    _pos++;
                }
                if (_pos == mark || !char.IsDigit(_text[_pos - 1]))
                {
                    throw new FormatException($"Bad exponent at {start} in formula '{_text}'");
                }
            }
            if (_pos == start)
            {
                throw new FormatException($"Number expected at {start} in formula '{_text}'");
            }
            // InvariantCulture fixes the decimal separator to '.' whatever the device culture. At
            // top level, "1,5" reads 1 and then fails in Eval on the ','.
            return double.Parse(_text.Substring(start, _pos - start), NumberStyles.Float, CultureInfo.InvariantCulture);
        }

        /// <summary>
        /// Each argument is a full sum, so "max(1, 2+3)" is 5. At least one argument is required,
        /// since an empty list fails with "Number expected". The case is chosen by name and
        /// argument count; min and max take any count.
        /// </summary>
        private double CallFunction(string name)
        {
            Expect('(');
            var args = new List<double> { ParseSum() };
            while (Accept(','))
            {
                args.Add(ParseSum());
            }
            Expect(')');
            switch (name)
            {
                case "abs" when args.Count == 1: return Math.Abs(args[0]);
                case "sqrt" when args.Count == 1: return Math.Sqrt(args[0]);
                // AwayFromZero makes round(2.5) give 3 and round(-2.5) give -3, where Math.Round's
                // default would give 2 and -2.
                case "round" when args.Count == 1: return Math.Round(args[0], MidpointRounding.AwayFromZero);
                // The digit count is truncated, so round(3.14159, 2.9) rounds to 2 places and
                // gives 3.14. Math.Round throws ArgumentOutOfRangeException for counts below 0 or
                // above 15.
                case "round" when args.Count == 2: return Math.Round(args[0], (int)args[1], MidpointRounding.AwayFromZero);
                case "floor" when args.Count == 1: return Math.Floor(args[0]);
                case "ceiling" when args.Count == 1: return Math.Ceiling(args[0]);
                case "min": return args.Min();
                case "max": return args.Max();
                case "pow" when args.Count == 2: return Math.Pow(args[0], args[1]);
                default: throw new FormatException($"Unknown function {name}/{args.Count} in formula '{_text}'");
            }
        }

        private bool Accept(char c)
        {
            SkipSpaces();
            if (_pos < _text.Length && _text[_pos] == c)
            {
                _pos++;
                return true;
            }
            return false;
        }

        private void Expect(char c)
        {
            if (!Accept(c))
            {
                throw new FormatException($"'{c}' expected at {_pos} in formula '{_text}'");
            }
        }

        private void SkipSpaces()
        {
            while (_pos < _text.Length && char.IsWhiteSpace(_text[_pos]))
            {
                _pos++;
            }
        }
    }
}
