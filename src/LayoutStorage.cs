/*
 * Typed storage of LayoutData records that reports the Layouts storage type and an empty binary
 * save path.
 */
using System;
using Common;
using UnityEngine;

/// <summary>
/// Holder for layout data
/// </summary>
[System.Serializable]
public class LayoutStorage : StorageBase<LayoutData> {
    public LayoutStorage() {
			
    }

		public override StorageType StorageType { get { return StorageType.Layouts; } }

		public override string BinarySavePath {
				get {
						return string.Empty;
				}
		}
}
