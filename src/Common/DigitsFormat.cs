/*
 * Resolves "#digits_format " placeholders into number-agreeing word forms, as one link in a chain
 * of context handlers. OnContextParam uses _Parse to read parenthesized groups from the
 * placeholder. The first is an optional name whose number comes from the wrapped context. The next
 * is a text key whose stored pattern list _GetFormIndex matches against that number's digits. The
 * last is a comma list from which _GetForm picks the chosen form. Names without the tag go on to
 * the wrapped context unchanged.
 */
using System;

using Veltelix.Common;

namespace Common
{
    public class DigitsFormat
    {
        /// <summary>
        /// The trailing space is part of the prefix, so the first group is searched for from just
        /// after it.
        /// </summary>
        public const string TagName = "#digits_format ";
        
        /// <summary>
        /// In this mode the number is looked up by name through the wrapped context, and untagged
        /// names are forwarded to it.
        /// </summary>
        public DigitsFormat(Context theContext)
        {
            mContext = theContext;
            mValue = string.Empty;
        }
        
        /// <summary>
        /// Fixes the number to theArg's text, so the placeholder's first group is the text key.
        /// With no wrapped context, untagged names are left unresolved.
        /// </summary>
        public DigitsFormat(object theArg)
        {
            mContext = null;
            mValue = theArg.ToString();
        }

        /// <summary>
        /// Its parameters follow the (name, ref value, ref result) shape used to call mContext, so
        /// one handler can wrap another; theResult set to true means the name was resolved.
        /// </summary>
        public void OnContextParam(string theName, ref string theValue, ref bool theResult)
        {
            // An earlier handler already produced the value.
            if (theResult)
                return;

            if (theName.StartsWith(TagName))
            {
                int Index = TagName.Length;
                
                string TextValue = string.Empty;
                string ValueString = string.Empty;
                bool Result;
                
                // get value
                if (mValue == string.Empty)
                {
                    // In context mode the first group names the number, e.g. "#digits_format
                    // (count)(key)(forms)".
                    Index = _Parse(theName, Index, ref TextValue);
                    if (TextValue == string.Empty)
                        return;
                    
                    Result = false;
                    if (mContext != null)
                        mContext(TextValue, ref ValueString, ref Result);
                    
                    // Unknown name: the placeholder is left unresolved so another handler may take
                    // it.
                    if (!Result)
                        return;
                }
                else
                {
                    ValueString = mValue;
                }
                
                int Value;
                // A value that is not an integer still counts as handled, with an empty output.
                if (!int.TryParse(ValueString, out Value))
                {
                    theValue = string.Empty;
                    theResult = true;
                    return;
                }
                
                // get text
                Index = _Parse(theName, Index, ref TextValue);
                if (TextValue == string.Empty)
                    return;
                
                // search index format
                int Form = _GetFormIndex(TextStorage.GetText(TextValue), ValueString);
                // No pattern matched and no default form index was given.
                if (Form < 0)
                    return;
                
                // get output
                _Parse(theName, Index, ref TextValue);
                if (TextValue == string.Empty)
                    return;
                
                // Form is a 1-based position in the comma list; see _GetForm.
                theValue = _GetForm(TextValue, Form);
                theResult = true;
                return;
            }

            // Untagged names pass straight through to the wrapped handler.
            if (mContext != null)
                mContext(theName, ref theValue, ref theResult);
        }

        /// <summary>
        /// Reads the text between the first '(' and the first ')' at or after theIndex, and returns
        /// the position after that ')', so successive calls walk the groups left to right. With no
        /// '(' it returns the text length; with no ')' it returns 0. In both cases theValue keeps
        /// its old content.
        /// </summary>
        protected int _Parse(string theText, int theIndex, ref string theValue)
        {
            int Index0 = theText.IndexOf('(', theIndex);
            if (Index0 >= 0)
            {
                int Index1 = theText.IndexOf(')', theIndex);
                if (Index1 >= 0)
                    theValue = theText.Substring(Index0+1, Index1-Index0-1);

                return Index1+1;
            }

            return theText.Length;
        }
    
        /// <summary>
        /// Matches a digit pattern against the number's text from the right, where 'x' matches any
        /// character and a leading 'x' also lets the lengths differ. Example: "x1" matches "21" and
        /// "111" but not "12" or "5".
        /// </summary>
        protected bool _Compare(string theFormatString, string theValue)
        {
            int Delta = theValue.Length - theFormatString.Length;
            // Without a leading wildcard the pattern must have exactly the value's length.
            if (Delta != 0 && theFormatString[0] != 'x')
                return false;
            
            for (int i = theFormatString.Length - 1; i >= 0; --i)
            {
                if (theFormatString[i] != 'x')
                {
                    // A fixed pattern digit with no value digit under it fails the match.
                    if ((i + Delta < 0) || (theValue[i + Delta] != theFormatString[i]))
                        return false;
                }
            }
            
            return true;
        }
    
        /// <summary>
        /// Returns N from the first "(pattern,...$N)" group whose pattern matches theValue. If none
        /// match, it returns the number after a '$' found past the last group, else -1. Example:
        /// with "(x1,$1)(x2,$2)$3", "21" gives 1 and "5" gives 3.
        /// </summary>
        protected int _GetFormIndex(string theFormatString, string theValue)
        {
            int Index = 0;
            while (Index < theFormatString.Length)
            {
                string Text = string.Empty;
                int NewIndex = _Parse(theFormatString, Index, ref Text);
                if (Text == string.Empty)
                    break;
                
                Index = NewIndex;
                int SpaceIndex = Text.IndexOf(',');
                // A group without a comma has no pattern, which ends the search.
                if (SpaceIndex < 0)
                    return -1;

                string FormatString = Text.Substring(0, SpaceIndex);
                if (_Compare(FormatString, theValue))
                {
                    Index = Text.IndexOf('$', SpaceIndex);
                    if (Index >= 0)
                        return System.Convert.ToInt32(Text.Substring(Index + 1, Text.Length - Index - 1));

                    return -1;
                }
            }
            
            // The default index is read from after the '$' to the end of the string, so it must
            // come last.
            Index = theFormatString.IndexOf('$', Index);
            if (Index >= 0)
                return System.Convert.ToInt32(theFormatString.Substring(Index + 1, theFormatString.Length - Index - 1));
            
            return -1;
        }
    
        /// <summary>
        /// Returns the theIndex-th entry (1-based) of a list separated by ", ", since each step
        /// skips a comma and the character after it. Example: "apple, apples" with index 2 starts
        /// at 7 and gives "apples". Indexes 0 and 1 both give the first entry.
        /// </summary>
        protected string _GetForm(string theText, int theIndex)
        {
            int Index = 0;
            while (theIndex > 1)
            {
                Index = theText.IndexOf(',', Index) + 2;
                theIndex--;
            }
            
            if (Index >= 0)
            {
                int EndIndex = theText.IndexOf(',', Index);
                if (EndIndex < 0)
                    EndIndex = theText.Length;

                return theText.Substring(Index, EndIndex - Index);
            }
            
            return string.Empty;
        }

        /// <summary>
        /// Handler through which untagged names, and in context mode number names, are resolved;
        /// null when built from a fixed value.
        /// </summary>
        protected Context mContext;
        /// <summary>
        /// Fixed number text; when empty, OnContextParam runs in context mode.
        /// </summary>
        protected string mValue = string.Empty;
    }
}
