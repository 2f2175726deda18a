/*
 * Shows a two-button dialog window. Callers fill in the text, button labels and handlers through
 * the setters, and the task manager's call to handleTask passes them all to the window. Each
 * button press runs the caller's handler, if one was set, and then hides the window with
 * animation.
 */
using Common.Logger;
using System;
using UnityEngine;

namespace Logic
{
    public class DialogMessageTask : ShowWindowTask
    {
        private static readonly Logger _log = Logger.get(typeof(InfoMessageTask), false);

        private UIDialogBox _uiMessageBox { get { return _windowInstance as UIDialogBox; } }

        private string _simpleText = String.Empty;

        private String _okText = "OK";
        private String _cancelText = "Cancel";

        private Action _okDelegate;
        private Action _cancelDelegate;

        public DialogMessageTask() : base( EoUIRoot.get<UIDialogBox>() ) {
        }

        public void setSimpleText(string text) {
            _simpleText = text;
        }

        /// <summary>
        /// Null or empty text falls back to the localized "yes_button" string, and setCancelText
        /// does the same with "no_button". If a setter is never called, the labels stay "OK" and
        /// "Cancel".
        /// </summary>
        public void setOkText(string text) {
            if( String.IsNullOrEmpty( text ) ) _okText = Veltelix.Common.TextStorage.GetText("yes_button");
            else _okText = text;
        }

        public void setCancelText(string text) {
            if( String.IsNullOrEmpty( text ) ) _cancelText = Veltelix.Common.TextStorage.GetText("no_button");
            else _cancelText = text;
        }

        public void setOkHandler( Action handler ) {
            _okDelegate = handler;
        }

        public void setCancelHandler( Action handler ) {
            _cancelDelegate = handler;
        }

        /// <summary>
        /// With no window instance, returning true ends the task at once. Otherwise showing the
        /// window and the return value come from the base class.
        /// </summary>
        public override Boolean handleTask() {
            if( _uiMessageBox == null ) {
                _log.Error( "_uiMessageBox is null, removing the task...");
                return true;
            }

            _uiMessageBox.setContent( _simpleText, _onInternalOkCallback, _onInternalCancelCallback, _okText, _cancelText );
            return base.handleTask();
        }

        private void _onInternalOkCallback() {
            _log.Assert( _uiMessageBox != null, "Assert!" );

            if( _okDelegate != null ) _okDelegate();
            _uiMessageBox.hide( UIWindow.WindowMode.Animated );
        }

        private void _onInternalCancelCallback() {
            _log.Assert( _uiMessageBox != null, "Assert!" );

            if( _cancelDelegate != null ) _cancelDelegate();
            _uiMessageBox.hide( UIWindow.WindowMode.Animated );
        }

    }
}
