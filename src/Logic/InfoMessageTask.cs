/*
 * Shows a one-button message box whose body, header and button text are set beforehand. The button
 * runs the optional handler and then hides the box.
 */
using Common;
using Common.Logger;
using System;
using UnityEngine;

namespace Logic
{
    public class InfoMessageTask : ShowWindowTask
    {
        private static readonly Logger _log = Logger.get(typeof(InfoMessageTask), false);

        private UIMessageBox _uiMessageBox { get { return _windowInstance as UIMessageBox; } }

        private string _simpleText = String.Empty;
        private String _buttonText = "OK";
        private String _headerText = String.Empty;

        private Action _delegate;

        public InfoMessageTask() : base( EoUIRoot.get<UIMessageBox>() ) {
        }

        public void setSimpleText(string text) {
            _simpleText = text;
        }

        public void setHeaderText(string text) {
            _headerText = text;
        }

        public void setHandler( Action deleg ) {
            _delegate = deleg;
        }

        public void setOkText(string text) {
            _buttonText = text;
        }

        /// <summary>
        /// With no window instance, the task ends by returning true. Otherwise it shows the box
        /// itself, passing this task, and returns false so the task is not finished on this call.
        /// </summary>
        public override Boolean handleTask() {
            if( _uiMessageBox == null ) {
                _log.Error( "_uiMessageBox is null, removing the task...");
                return true;
            }

            _uiMessageBox.setContent( _simpleText, _buttonText, _headerText, _onInternalCallback );
            _uiMessageBox.show( UIWindow.WindowMode.Animated, this );
            return false;
        }

        /// <summary>
        /// The caller's handler runs before the animated hide starts.
        /// </summary>
        private void _onInternalCallback() {
            _log.Assert( _uiMessageBox != null, "Assert!" );

            if( _delegate != null ) _delegate();
            _uiMessageBox.hide( UIWindow.WindowMode.Animated );

        }
    }
}
