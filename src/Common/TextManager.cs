/*
 * Pairs text entries with the file that owns them. Constructing a TextData registers it with its
 * TextFile, and TextFile.AddText refuses entries that already belong to a file, so each entry is
 * listed under at most one file.
 */
using System.Collections.Generic;

namespace Common
{
    public class TextFile
    {
        public TextFile()
        {
        }
        
        public bool AddText(TextData theText)
        {
            if (theText.File != null)
                return false;
            
            mTexts.Add(theText);
            return true;
        }
        
        protected List<TextData> mTexts = new List<TextData>();
    }

    public class TextData
    {
        public TextData(string theText, TextFile theFile)
        {
            mText = theText;
            // File is still null at this point, so AddText accepts the new entry and the
            // back-reference is set.
            if (theFile.AddText(this))
                mFile = theFile;
        }
        
        public override string ToString()
        {
            return mText;
        }
        
        public TextFile File
        {
            get { return mFile; }
        }

        public string Text
        {
            get { return mText; }
            set { mText = value; }
        }
        
        protected TextFile mFile;
        protected string mText = string.Empty;
    }

    public class TextManager
    {
    }
}
