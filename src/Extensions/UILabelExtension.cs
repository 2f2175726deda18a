/*
 * Extension methods that set UILabel text from TextStorage by id. They also pass localisation of
 * UILabel and BitmapMeshText to a LocalizedLabel component on the same object.
 */
using UnityEngine;
using Veltelix.Common;

namespace Extensions
{
	public static class UILabelExtension
	{
		/// <summary>
		/// Leaves the label's text unchanged when TryGetText fails for the id.
		/// </summary>
		public static void setTextById( this UILabel label, string textId )
		{
			string text = string.Empty;
			if ( TextStorage.TryGetText( textId, out text ) )
			{
				label.text = text;
			}
		}

		/// <summary>
		/// Passes args to the formatted text; if the lookup or formatting fails, the label keeps
		/// its current text.
		/// </summary>
		public static void parseTextById( this UILabel label, string textId, params object[] args )
		{
			string text = string.Empty;
			if ( TextStorage.TryParseAndFormat( textId, out text, args ) )
			{
				label.text = text;
			}
		}

		public static void applyLocalizeDefault( this UILabel label, params object[] p )
		{
			applyLocalize( label, LocalizedLabel.LOC_IDX_DEFAULT, p );
		}

		/// <summary>
		/// Without a LocalizedLabel component, only a warning is logged and the text stays as it
		/// is.
		/// </summary>
		public static void applyLocalize( this UILabel label, int locKeyIndex, params object[] p )
		{
			LocalizedLabel localized = label.GetComponent<LocalizedLabel>();
			if ( localized != null )
			{
				localized.localize( locKeyIndex, p );
			}
			else
			{
				Debug.LogWarning( "Can't localize, LocalizedLabel component not found" );
			}
		}

		public static void applyLocalizeDefault( this BitmapMeshText label, params object[] p )
		{
			applyLocalize( label, LocalizedLabel.LOC_IDX_DEFAULT, p );
		}

		public static void applyLocalize( this BitmapMeshText label, int locKeyIndex, params object[] p )
		{
			LocalizedLabel localized = label.GetComponent<LocalizedLabel>();
			if ( localized != null )
			{
				localized.localize( locKeyIndex, p );
			}
			else
			{
				Debug.LogWarning( "Can't localize, LocalizedLabel component not found" );
			}
		}
	}
}
