/*
 * Evaluates arithmetic expressions with +, -, *, /, parentheses and decimal numbers, and
 * separately validates where square-bracket parameter names sit in formula strings. Public
 * Evaluate first runs IsValid, then parses by recursive descent over one index passed by ref:
 * Evaluate sums terms, Term multiplies or divides numbers, and GetNumber reads a literal or
 * recurses into a parenthesized group. Every failed check overwrites the static LastError, and
 * every successful IsValid or IsParamsValid clears it. There is no unary minus, so an expression
 * cannot start with '-' or have '-' right after '('.
 */
using System;
using System.Collections.Generic;

namespace Veltelix.Common
{
    /// <summary>
    /// Калькулятор арифметических выражений. Поддерживает скобки.
    /// </summary>
    public static class StringCalculator
    {
        /// <summary>
        /// Последняя ошибка в строке (вызванная Evaluate, IsValid или IsParamsValid)
        /// </summary>
        public static string LastError = string.Empty;

        private enum ErrorType
        {
            /// <summary>
            /// StringIsEmpty is reported by both validators. ParamMissName and the CurlyBrackets
            /// values come only from IsParamsValid, and all others only from IsValid.
            /// </summary>
            InvalidSymbol, StringIsEmpty, ParamMissName, FirstChar, LastChar, AfterSign, AfterNumber,
            AfterDecimalSeparator, OnlyOneDecimalSeparator, ParanthesesCount, ParanthesesCountClosing,
            ParanthesesAfterClosing, ParanthesesAfterOpening, CurlyBracketsCount, CurlyBracketsCountOpening,
            CurlyBracketsCountClosing, CurlyBracketsBeforeOpening, CurlyBracketsAfterClosing
        };
        /// <summary>
        /// Every ErrorType has an entry, so LogError falls back to the enum name only for a value
        /// added without a message.
        /// </summary>
        private static Dictionary<ErrorType, string> errorMessages = new Dictionary<ErrorType, string>()
        {
            { ErrorType.InvalidSymbol, "В строке не допустимый символ" },
            { ErrorType.StringIsEmpty, "Строка пустая" },
            { ErrorType.ParamMissName, "У параметра должно быть имя" },
            { ErrorType.FirstChar, "Строка должна начинаться с цифры или открывающейся скобки" },
            { ErrorType.LastChar, "Строка должна заканчиваться цифрой или закрывающейся скобкой" },
            { ErrorType.AfterSign, "После арифметического знака должна быть цифра или открывающаяся скобка" },
            { ErrorType.AfterNumber, "После цифры должна быть другая цифра, арифметический знак, десятичный разделитель или закрывающая скобка" },
            { ErrorType.AfterDecimalSeparator, "После десятичного разделителя должна быть цифра" },
            { ErrorType.OnlyOneDecimalSeparator, "У числа должен быть только один десятичный разделитель" },
            { ErrorType.ParanthesesCount, "Количество открывающихся/закрывающихся скобок не совпадает" },
            { ErrorType.ParanthesesCountClosing, "Закрывающихся скобок больше чем открывающихся" },
            { ErrorType.ParanthesesAfterClosing, "После закрывающейся скобки должен быть арифметический знак или еще одна закрывающаяся скобка" },
            { ErrorType.ParanthesesAfterOpening, "После открывающейся скобки должна быть цифра или еще одна открывающаяся скобка" },
            { ErrorType.CurlyBracketsCount, "Количество открывающихся/закрывающихся фигурных скобок не совпадает" },
            { ErrorType.CurlyBracketsCountOpening, "Открывающихся фигурных скобок больше чем закрывающихся" },
            { ErrorType.CurlyBracketsCountClosing, "Закрывающихся фигурных скобок больше чем открывающихся" },
            { ErrorType.CurlyBracketsBeforeOpening, "Перед открывающейся фигурной скобкой должен быть арифметический знак (если '[' не первый символ)" },
            { ErrorType.CurlyBracketsAfterClosing, "После закрывающейся фигурной скобки должен быть арифметический знак (если ']' не последний символ)" },
        };

        /// <summary>
        /// Возвращает результат вычисления математического выражения. В случае ошибки бросает exception.
        /// </summary>
        /// <param name="expression">Выражение для вычисления, например: "123", "1/3+5*(2-3)"</param>
        /// <returns>Результат вычисления</returns>
        public static double Evaluate(string expression)
        {
            // Validation runs first so the parser below can assume a well-formed string; an
            // invalid one throws with LastError in the message.
            if (!IsValid(expression)) {
                throw new ArgumentException("Expression not vaild! " + LastError);
            }

            // Indexes will be set by functions
            return Evaluate(expression, 0, expression.Length);
        }
        /// <summary>
        /// Sums the terms between startIndex and endIndex (exclusive) from left to right, so
        /// "8-3-2" gives 8, then 5, then 3. Term stops on any char it does not consume, so the char
        /// read here should be '+', '-' or whitespace; anything else throws.
        /// </summary>
        private static double Evaluate(string expression, int startIndex, int endIndex)
        {
            int index = startIndex;
            double value = Term(expression, ref index, endIndex);

            while (index < endIndex)
            {
                char sign = expression[index++];
                switch (sign)
                {
                    case '+':
                        value += Term(expression, ref index, endIndex);
                        break;
                    case '-':
                        value -= Term(expression, ref index, endIndex);
                        break;
                    default:
                        if (sign != '\t' && sign != ' ') {
                            throw new ArgumentException("Probably IsValid() returns true, but expression not valid!");
                        }

                        break;
                }
            }

            return value;
        }

        /// <summary>
        /// Multiplies or divides numbers left to right and leaves index on the first other char
        /// without consuming it. That is how * and / bind tighter: in "2+3*4" the term 3*4 is
        /// finished before Evaluate adds it. Division follows double rules, so dividing by zero
        /// yields infinity or NaN rather than throwing.
        /// </summary>
        private static double Term(string expression, ref int index, int endIndex)
        {
            double value = GetNumber(expression, ref index, endIndex);

            while (index < endIndex)
            {
                char sign = expression[index];
                switch (sign)
                {
                    case '*':
                        ++index;
                        value *= GetNumber(expression, ref index, endIndex);
                        break;
                    case '/':
                        ++index;
                        value /= GetNumber(expression, ref index, endIndex);
                        break;
                    case '\t':
                    case ' ':
                        ++index;
                        break;
                    default:
                        return value;
                }
            }

            return value;
        }

        /// <summary>
        /// Reads one operand starting at index and leaves index just past it. The operand is either
        /// a whole parenthesized group, evaluated recursively, or a decimal literal.
        /// </summary>
        private static double GetNumber(string expression, ref int index, int endIndex)
        {
            char ch = expression[index];

            while (ch == ' ' || ch == '\t')
            {
                ch = expression[++index];
            }

            if (ch == '(')
            {
                // Counts parentheses from the opening one so nested groups are skipped whole. The
                // scan ends with index one past the matching ')'.
                int paranthesesCount = 0;
                int startIndex = index;
                while (index < endIndex)
                {
                    ch = expression[index++];

                    if (ch == '(')
                    {
                        ++paranthesesCount;
                    }
                    else if (ch == ')')
                    {
                        --paranthesesCount;
                    }

                    if (paranthesesCount == 0)
                    {
                        break;
                    }
                }

                // startIndex + 1 and index - 1 cut off both parentheses. For example, "(2-3)" at 0
                // ends with index 5 and evaluates the range 1 to 4, "2-3", giving -1.
                return Evaluate(expression, startIndex + 1, index - 1);
            }
            else
            {
                // Digits before the '.' build the integer part and digits after it build the
                // fraction, which is counted so it can be scaled down afterwards.
                bool decimalFlag = false;
                // Integer and fractional digits are kept as double, so long literals keep their
                // magnitude instead of wrapping around.
                double intValue = 0;
                double decimalIntValue = 0;
                int decimalDigitsCount = 0;
                while (index < endIndex)
                {
                    ch = expression[index];
                    if (ch >= '0' && ch <= '9')
                    {
                        if (decimalFlag)
                        {
                            decimalIntValue = decimalIntValue * 10 + (ch - '0');
                            ++decimalDigitsCount;
                        }
                        else
                        {
                            intValue = intValue * 10 + (ch - '0');
                        }

                        ++index;
                    }
                    else if (ch == '.')
                    {
                        decimalFlag = true;
                        ++index;
                    }
                    else if (ch == ' ' || ch == '\t')
                    {
                        ++index;
                    }
                    else
                    {
                        // Any other char, such as an operator or ')', ends the literal and is left
                        // for the caller.
                        break;
                    }
                }

                double value = (double)intValue;

                if (decimalDigitsCount != 0)
                {
                    double decimalValue = (double)decimalIntValue;
                    // Scales the fractional digits down by one tenth per digit, so "3.25" gives 3
                    // plus 25 / 10 / 10, which is 3.25.
                    for (int i = 0; i < decimalDigitsCount; ++i)
                    {
                        decimalValue /= 10.0;
                    }

                    value += decimalValue;
                }

                return value;
            }
        }

        /// <summary>
        /// Проверяет правильность выражения. Если неправильно, то можно получить описание ошибки через LastError.
        /// </summary>
        /// <param name="expression">Выражение для проверки, например: "123", "1/3+5*(2-3)"</param>
        /// <returns>true если правильное, false если нет</returns>
        public static bool IsValid(string expression)
        {
            // check for null or empty
            if (string.IsNullOrEmpty(expression)) {
                LogError(ErrorType.StringIsEmpty);
                return false;
            }

            // trim whitespaces in expression
            int startIndex = 0;
            // Leading and trailing spaces and tabs are left out of checking. endIndex never drops
            // below 0, so an all-whitespace string ends with startIndex past endIndex and is
            // reported as empty.
            int endIndex = expression.Length - 1;
            while (startIndex <= endIndex && (expression[startIndex] == ' ' || expression[startIndex] == '\t')) {
                ++startIndex;
            }

            while ((expression[endIndex] == ' ' || expression[endIndex] == '\t') && endIndex > 0) {
                --endIndex;
            }

            if (startIndex > endIndex) {
                LogError(ErrorType.StringIsEmpty);
                return false;
            }

            // check first and last characters
            char firstChar = expression[startIndex];
            char lastChar = expression[endIndex];
            // Marks that the current number already has a '.'; any char other than a digit resets
            // it. So "1.2+3.4" passes while "1.2.3" fails.
            bool isDecimal = false;
            // The first char must be a digit or '(' and the last a digit or ')', which rules out a
            // leading sign such as "-5".
            if ((firstChar < '0' || firstChar > '9') && firstChar != '(') {
                LogError(ErrorType.FirstChar);
                return false;
            }

            if ((lastChar < '0' || lastChar > '9') && lastChar != ')') {
                LogError(ErrorType.LastChar);
                return false;
            }
            int parenthesesCounter = 0;

            // Each pass checks a char against the next non-whitespace char, so the loop stops
            // before endIndex. The last char was already limited to a digit or ')' above.
            for (int currentIndex = startIndex; currentIndex < endIndex; ++currentIndex) {
                // current char
                char currChar = expression[currentIndex];

                //whitespace is an exception
                if (currChar == ' ' || currChar == '\t') {
                    continue;
                }

                // next char
                char nextChar = expression[currentIndex + 1];
                while (nextChar == ' ' || nextChar == '\t') {
                    // Skips over whitespace; it cannot run past the end because the char at
                    // endIndex is not whitespace.
                    nextChar = expression[++currentIndex + 1];
                }

                // Only the current char is tested here. An invalid next char is caught by
                // whichever adjacency rule below applies to the current one.
                if (!IsValidSymbol(currChar)) {
                    LogError(ErrorType.InvalidSymbol);
                    return false;
                }

                // update parentheses counter if current char is parenthesis
                if (currChar == '(') {
                    ++parenthesesCounter;
                }
                else if (currChar == ')') {
                    --parenthesesCounter;
                }

                // The counter may never go negative during the scan, so a ')' with no open '('
                // before it fails at once, even if later chars would balance the totals.
                if (parenthesesCounter < 0) {
                    LogError(ErrorType.ParanthesesCountClosing);
                    return false;
                }

                // get types of current and next chars
                bool isCurrNumber = IsNumber(currChar);
                bool isCurrSign = IsSign(currChar);
                bool isNextNumber = IsNumber(nextChar);
                bool isNextSign = IsSign(nextChar);

                // check if A and B can be next to each other in a string
                if (isCurrNumber && !isNextNumber && !isNextSign && nextChar != '.' && nextChar != ')') {
                    // Reached when a digit is followed by anything but a digit, sign, '.' or ')'.
                    // So there is no implicit multiplication, and "2(3)" fails here.
                    LogError(ErrorType.AfterNumber);
                    return false;
                }

                if (isCurrSign && !isNextNumber && nextChar != '(') {
                    LogError(ErrorType.AfterSign);
                    return false;
                }

                if (currChar == '.' && !isNextNumber) {
                    LogError(ErrorType.AfterDecimalSeparator);
                    return false;
                }

                if (currChar == '(' && !isNextNumber && nextChar != '(') {
                    LogError(ErrorType.ParanthesesAfterOpening);
                    return false;
                }

                if (currChar == ')' && !isNextSign && nextChar != ')') {
                    LogError(ErrorType.ParanthesesAfterClosing);
                    return false;
                }

                // handle decimals
                if (currChar == '.') {
                    // check if there already is a decimal separator
                    if (isDecimal) {
                        LogError(ErrorType.OnlyOneDecimalSeparator);
                        return false;
                    }

                    // we found a decimal separator
                    isDecimal = true;
                }
                else if (!isCurrNumber) {
                    // new number, reset
                    isDecimal = false;
                }
            }

            // check last symbol as well
            if (lastChar == ')') {
                // The final ')' sits at endIndex, outside the loop, so it is counted here before
                // the balance check.
                --parenthesesCounter;
            }

            if (parenthesesCounter != 0) {
                LogError(ErrorType.ParanthesesCount);
                return false;
            }

            LastError = string.Empty;
            return true;
        }

        /// <summary>
        /// Проверяет строку с параметрами в квадратных скобках, например "{#atk*[N1]+#atk*[N2]}".
        /// Если неправильно, то можно получить описание ошибки через LastError.
        /// </summary>
        /// <param name="expression">Выражение для проверки</param>
        /// <returns>true если правильное, false если нет</returns>
        public static bool IsParamsValid(string expression)
        {
            // check for null or empty
            if (string.IsNullOrEmpty(expression)) {
                LogError(ErrorType.StringIsEmpty);
                return false;
            }

            // trim whitespaces in expression
            int startIndex = 0;
            int endIndex = expression.Length - 1;
            while (startIndex <= endIndex && (expression[startIndex] == ' ' || expression[startIndex] == '\t')) {
                ++startIndex;
            }

            while ((expression[endIndex] == ' ' || expression[endIndex] == '\t') && endIndex > 0) {
                --endIndex;
            }

            if (startIndex > endIndex) {
                LogError(ErrorType.StringIsEmpty);
                return false;
            }

            // Only the placement of '[' and ']' is checked here; other chars, including operators
            // and parameter names, are not validated. The counter allows at most one open bracket,
            // so brackets cannot nest.
            int curlyBracketsCounter = 0;
            // prevCh holds the last non-whitespace char seen, since passes over whitespace skip
            // the assignment at the bottom of the loop.
            char prevCh = '\0', ch = '\0', nextCh = '\0';
            for (int i = startIndex; i < endIndex; ++i) {
                ch = expression[i];
                //whitespace is an exception
                if (ch == ' ' || ch == '\t') {
                    continue;
                }

                nextCh = expression[i + 1];
                while (nextCh == ' ' || nextCh == '\t') {
                    nextCh = expression[++i + 1];
                }

                // update brackets counter if current char is bracket
                if (ch == '[') {
                    ++curlyBracketsCounter;
                }
                else if (ch == ']') {
                    --curlyBracketsCounter;
                }

                if (curlyBracketsCounter < 0) {
                    LogError(ErrorType.CurlyBracketsCountClosing);
                    return false;
                }

                if (curlyBracketsCounter > 1) {
                    LogError(ErrorType.CurlyBracketsCountOpening);
                    return false;
                }

                if (ch == '[' && nextCh == ']') {
                    LogError(ErrorType.ParamMissName);
                    return false;
                }

                // A '[' needs a sign or '(' before it unless it is the first non-whitespace char.
                // For example, "2*[N1]" passes and "2[N1]" fails.
                if (ch == '[' && i != startIndex && !IsSign(prevCh) && prevCh != '(') {
                    LogError(ErrorType.CurlyBracketsBeforeOpening);
                    return false;
                }

                // A ']' inside the string must be followed by a sign or ')'. A ']' at the very end
                // is not checked by this loop.
                if (ch == ']' && !IsSign(nextCh) && nextCh != ')') {
                    LogError(ErrorType.CurlyBracketsAfterClosing);
                    return false;
                }
                prevCh = ch;
            }

            // A closing ']' in the last position is outside the loop, so it is counted here. For
            // example, "[N1]" leaves the counter at 1 after the loop and reaches 0 only after this
            // step.
            if (expression[endIndex] == ']') {
                --curlyBracketsCounter;
            }

            if (curlyBracketsCounter != 0) {
                LogError(ErrorType.CurlyBracketsCount);
                return false;
            }

            LastError = string.Empty;
            return true;
        }

        /// <summary>
        /// Определяет, является ли символ действительным
        /// </summary>
        /// <param name="ch">Символ для проверки</param>
        /// <returns>True если действительный, false если нет</returns>
        private static bool IsValidSymbol(char ch)
        {
            if (ch >= '0' && ch <= '9' || ch == '+' || ch == '-' || ch == '*' || ch == '/' || ch == '(' || ch == ')' || ch == '.')
                return true;
            else
                return false;
        }

        /// <summary>
        /// Является ли символ числом
        /// </summary>
        private static bool IsNumber(char ch)
        {
            return ch >= '0' && ch <= '9';
        }

        /// <summary>
        /// Является ли символ арифметическим знаком
        /// </summary>
        private static bool IsSign(char ch)
        {
            return ch == '+' || ch == '-' || ch == '*' || ch == '/';
        }

        /// <summary>
        /// Записывает ошибку в LastError
        /// </summary>
        /// <param name="error">Тип ошибки</param>
        private static void LogError(ErrorType error)
        {
            LastError = errorMessages.ContainsKey(error) ? errorMessages[error] : error.ToString();
        }
    }
}
