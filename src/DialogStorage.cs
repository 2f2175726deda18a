/*
 * Registers dialog data as the Dialogs storage type, with an empty binary save path.
 */
using System;

[Serializable]
public class DialogStorage : StorageBase<DialogData>
{
    public override StorageType StorageType { get { return StorageType.Dialogs; } }
    public override string BinarySavePath { get { return string.Empty; } }
}
