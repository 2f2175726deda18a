/*
 * A resource carries an id, a path, a free tag and any extra string attributes. Its attributes can
 * be read and written by name or by index through Common.IAttributes. Each class handles its own
 * index range and hands every other index to its base. Resource has id and path, which
 * GetAttributeName gives as 0 and 1. SoundResource adds volume, which GetAttributeIndex gives as
 * 2. Load, Upload and IsLoaded form the lifecycle: SoundResource loads an AudioClip by Path into
 * an Audio.Sound, and Upload releases it.
 */
using UnityEngine;
using System;
using System.Collections.Generic;

namespace Gui
{
    public class Resource : Common.IAttributes
    {				
        protected ResourceType	mType = ResourceType.Unknown; // type of this resource Unknown is an invalid type
        protected string mId = string.Empty; // Unique id created on in all possible ways
        protected string mPath = string.Empty; // path to save file
        protected object mTag = null; // a node field for all other values
        protected Dictionary<string, string> mAttrs = new Dictionary<string, string>();

        protected string[] cdd = { "id", "path" }; // default attributes

        public Resource()
        {
            // When a SoundResource is built, the virtual Reset called below runs
            // SoundResource.Reset. C# runs derived field initializers before this base
            // constructor, so mSound and mVolume already hold their initial values at that point.
            mType = ResourceType.Unknown;
            // class constructors are in hierarchical order
            // and only a resource can be of unknown type,
            // so construct if it is a call from outside (like creating Resource())
            if (this is Resource) Reset();
        }

		// Properties
		// ==========

        public ResourceType Type
        {
            get { return this.mType; }
        }

        public string Id
        {
            set { mId = value; }
            get { return this.mId; }
        }

        public string Path
        {
            set { mPath = value; }
            get { return mPath; }
        }

        public object Tag
        {
            set { this.mTag = value; }
            get { return mTag; }
        }
        
		
		
        /** Needed to contract the resource
         * */
        public virtual void Reset()
        {
            mId = string.Empty;
            mPath = string.Empty;
            mTag = null;
        }

        /** Load the resource entirely. The resource does not need to have the same method signature. 
         * */
        public virtual bool Load()
        {
            return false;
        }
        
        /** Use some kind of destroy function that is usually called by destructor. Should be called for memory management
         * */
        public virtual bool Upload()
        {
            return false;
        }

        /** Specifies if the resource is already loaded. */
        public virtual bool IsLoaded()
        {
            return false;
        }

        /* Attributes
         * ==========
         * */

        public override bool SetAttribute(string theName, string theValue)
        {
            // If the base does not accept the name, the value goes into mAttrs and overwrites any
            // earlier value. So this overload returns true for every name.
            bool wasSet = base.SetAttribute(theName, theValue);
            if (wasSet == true) return true;
			
			// force add custom attributes
            mAttrs[theName] = theValue;
            return true;
        }

        public override bool GetAttribute(string theName, ref string theValue)
        {
            // The base is asked first; mAttrs is used only when the base reports the name as not
            // found. When neither has the name, theValue is left unchanged and the result is
            // false.
            bool wasSet = base.GetAttribute(theName, ref theValue);

            string value;
            if (!wasSet && mAttrs.TryGetValue(theName, out value))
            {
                theValue = value;
                wasSet = true;
            }
            return (wasSet);
        }

        public override int GetAttributeIndex(string theName)
        {
            // A linear search of cdd: "id" gives 0 and "path" gives 1. Any other name goes to the
            // base.
            for (int i = 0; i < cdd.Length; i++)
                if (cdd[i] == theName)
                    return i;
                    
            return base.GetAttributeIndex(theName);
        }

        public override string GetAttributeName(int theIndex)
        {
            // The bound 2 matches the length of cdd.
            if (theIndex >= 0 && theIndex < 2)
                return cdd[theIndex];
                
            return base.GetAttributeName(theIndex);
        }

        public override int GetAttrubuteCount()
        {
            // The two indexed attributes declared in cdd.
            return 2;
        }

        public override bool SetAttribute(int theIndex, string theValue)
        {
            // The index is cast to ResourceAttribute. The begin case writes the id and the path
            // case writes the path; every other index goes to the base.
            ResourceAttribute rattr = (ResourceAttribute)theIndex;
            switch (rattr)
            {
                case ResourceAttribute.begin:
                    this.mId = theValue;
                    return true;
                case ResourceAttribute.path:
                    this.mPath = theValue;
                    return true;
            }
			
            return base.SetAttribute(theIndex, theValue);
        }

        public override bool GetAttribute(int theIndex, ref string theValue)
        {
            ResourceAttribute rattr = (ResourceAttribute)theIndex;
            switch (rattr)
            {
                case ResourceAttribute.begin:
                    theValue = this.mId;
                    return true;
                case ResourceAttribute.path:
                    theValue = this.mPath;
                    return true;
            }
			
            return base.GetAttribute(theIndex, ref theValue);
        }

        public override bool IsDefaultAttribute(int theIndex)
        {
            ResourceAttribute rattr = (ResourceAttribute)theIndex;
            // Id and path are never reported as default, even when they are empty.
            switch (rattr)
            {
                case ResourceAttribute.begin:
                    return false;
                case ResourceAttribute.path:
                    return false;
            }
			
            return base.IsDefaultAttribute(theIndex);
        }
    }

    public class SoundResource : Resource
    {
        public SoundResource()
        {
            // The type is set before Reset, so this instance reports Sound from here on.
            mType = ResourceType.Sound;
            // class constructors are in hierarchical order
            // and only a resource can be of unknown type,
            // so construct if it is a call from outside (like creating Resource())
            if (this is SoundResource) Reset();
        }

        public Audio.Sound Sound
        {
            set { this.mSound = value; }
            get { return this.mSound; }
        }

        public float Volume
        {
            get { return mVolume; }
            // The value is stored even when no sound is loaded, and Load applies it later. A sound
            // that is already loaded gets it at once.
            set
            {
                mVolume = value;
                if (mSound != null)
                    mSound.Volume = value;
            }
        }

        public override void Reset()
        {
            // Clears the base fields, releases any loaded sound through Upload, and sets the
            // volume back to 1.
            base.Reset();
            
            Upload();
            mVolume = 1f;
        }

        public override bool Load()
        {
            // A second Load keeps the existing sound and does not read the clip again.
            if (IsLoaded()) return true;

            AudioClip clip = (AudioClip)ResourcesEx.Load(this.Path, typeof(AudioClip));
            // With no clip at Path, it returns false and stays unloaded, so IsLoaded remains
            // false.
            if (clip == null)
                return false;

            mSound = new Audio.Sound();
            mSound.AudioClip = clip;
            // The new sound takes the volume set so far, through the Volume property or an
            // attribute.
            mSound.Volume	= mVolume;
            return true;
        }

        public override bool Upload()
        {
            // Dropping the reference makes IsLoaded false. The method returns true even when
            // nothing was loaded.
            if (mSound != null)
                mSound.Reset();
            mSound = null;
            return true;
        }

        public override bool IsLoaded()
        {
            return mSound != null;
        }

        public Audio.Sound mSound = null;
        public float mVolume = 1f;

        protected string[] mAttrNames = { "volume" };

        public override int GetAttributeIndex(string theName)
        {
            // Names are numbered after the two base indices: "volume" at position 0 gives 0 + 2 =
            // 2.
            for (int i = 0; i < mAttrNames.Length; i++)
                if (mAttrNames[i] == theName)
                    return i + 2;

            return base.GetAttributeIndex(theName);
        }

        public override string GetAttributeName(int theIndex)
        {
            // Only index 2 belongs to this class, and it maps to mAttrNames[0]; every other index
            // goes to Resource.
            if (theIndex >= 2 &&
                theIndex < 3)
                return mAttrNames[theIndex - 2];

            return base.GetAttributeName(theIndex);
        }

        public override int GetAttrubuteCount()
        {
            // Two base attributes plus volume.
            return 3;
        }

        public override bool SetAttribute(int theIndex, string theValue)
        {
            SoundResourceAttribute srattr = (SoundResourceAttribute)theIndex;
            switch (srattr)
            {
                case SoundResourceAttribute.begin:
                    // Convert.ToSingle parses with the current culture and throws on text that is
                    // not a number; a null string gives 0. It writes mVolume directly, not through
                    // Volume, so a sound that is already loaded is not updated here.
                    this.mVolume = Convert.ToSingle(theValue);
                    return true;
            }

            return base.SetAttribute(theIndex, theValue);
        }

        public override bool GetAttribute(int theIndex, ref string theValue)
        {
            SoundResourceAttribute srattr = (SoundResourceAttribute)theIndex;
            switch (srattr)
            {
                case SoundResourceAttribute.begin:
                    // ToString also uses the current culture, so the written text reads back
                    // through Convert.ToSingle on the same culture.
                    theValue = this.mVolume.ToString();
                    return true;
            }

            return base.GetAttribute(theIndex, ref theValue);
        }

        public override bool IsDefaultAttribute(int theIndex)
        {
            SoundResourceAttribute srattr = (SoundResourceAttribute)theIndex;
            switch (srattr)
            {
                case SoundResourceAttribute.begin:
                    // An exact float comparison: 1 is default, but 0.999 is not.
                    return (mVolume == 1.0f);
            }

            return base.IsDefaultAttribute(theIndex);
        }
    }
}
