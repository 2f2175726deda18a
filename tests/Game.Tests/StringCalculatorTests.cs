/*
 * xUnit tests pin StringCalculator.Evaluate results for precedence, parentheses, left grouping,
 * whitespace and long literals, and check that malformed input fails IsValid or throws
 * ArgumentException.
 */
using System;
using Veltelix.Common;
using Xunit;

namespace Game.Tests
{
    public class StringCalculatorTests
    {
        [Fact]
        public void EvaluatesPrecedenceParenthesesAndLeftAssociativity()
        {
            Assert.Equal(14, StringCalculator.Evaluate("2+3*4"));
            Assert.Equal(20, StringCalculator.Evaluate("(2+3)*4"));
            // Left grouping gives (8-2)-1 = 5, while right grouping would give 8-(2-1) = 7;
            // likewise 8/2/2 gives 2, not 8.
            Assert.Equal(5, StringCalculator.Evaluate("8-2-1"));
            Assert.Equal(2, StringCalculator.Evaluate("8/2/2"));
            Assert.Equal(1.5, StringCalculator.Evaluate(" 1.5 "));
        }

        [Fact]
        public void EvaluatesLiteralsOfMoreThanTenDigits()
        {
            // Twelve digits with a fraction must parse exactly.
            Assert.Equal(12345678901.5, StringCalculator.Evaluate("12345678901.5"));
        }

        [Fact]
        public void RejectsMalformedExpressions()
        {
            Assert.False(StringCalculator.IsValid("(1+2"));
            Assert.False(StringCalculator.IsValid("1+"));
            Assert.Throws<ArgumentException>(() => StringCalculator.Evaluate("2*(3"));
        }
    }
}
