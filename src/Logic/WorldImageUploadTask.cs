/*
 * Uploads an image through the social service and reports the resulting URL to a callback, with an
 * empty string on failure. handleTask sends the upload while the state is Uploading and returns
 * true in every branch; the reply arrives later in _onImageUrlReceived, which records the URL and
 * the final state.
 */
using System;
using UnityEngine;

namespace Logic {
    class WorldImageUploadTask : Logic.LogicTask {
        public enum State {
            Uploading,
            Success,
            Failure
        }

        protected static WorldImageUploadTask s_task;

        private byte[] _image;
        private Action<string> _callback;

        #region API
        
        public State state { get; private set; }

        public override bool isExecuting { get; set; }

        public string uploadedImageUrl { get; private set; }

        #endregion

        public WorldImageUploadTask(byte[] image, Action<string> callback) {
            _image = image;
            _callback = callback;
        }

        /// <summary>
        /// The callback is invoked directly without a null check, so the constructor must receive
        /// one.
        /// </summary>
        void _onImageUrlReceived(string url, SharedConsts.ServerResponseCodes code) {

            switch (code) {
                case SharedConsts.ServerResponseCodes.OK:
                    uploadedImageUrl = url;
                    state = State.Success;
                    _callback(url);
                    break;
                default:
                    state = State.Failure;
                    _callback(string.Empty);
                    break;
            }
        }

        public override bool handleTask() {
            switch (state) {
                case State.Uploading:
                    SocialServiceProxy.remoteInstance.uploadImage(_image, _onImageUrlReceived);
                    break;
                case State.Success:
                case State.Failure:
                default:
                    isExecuting = false;
                    return true;
            }

            isExecuting = false;
            return true;
        }
    }
}
