/*
 * Shows the Facebook connect offer through a state machine. It starts a spinner, obtains the
 * remote-data request as a dependency, checks the reward data and loads the reward image. It then
 * queues a separate ShowWindowTask for the offer window. handleTask runs the steps back to back
 * while canHandle keeps allowing it. Waits happen through isExecuting during the image load and
 * through the timeout reported by hasTimeout and timeout. Any missing data or timeout leads to
 * Abort, and removeTask stops the spinner started at Start.
 */
using UnityEngine;

namespace Logic
{
	public class ShowFacebookOfferWindowTask : ShowWindowTask 
	{
        /// <summary>
        /// Start, LoadRemoteData, CheckConditions, LoadImage and ShowOffer run in that order. Abort
        /// and Invalid end the task.
        /// </summary>
        public enum State
        {
            Start,
            LoadRemoteData,
            LoadImage,
            ShowOffer,
            CheckConditions,
            Abort,
            Invalid
        }

        private State _state = State.Start;
        private Ether.Events.LongOperationEventData _spinnerEvent = null;
        public ShowFacebookOfferWindowTask():base(EoUIRoot.get<FacebookOfferWindow>()) 
        {

        }

        /// <summary>
        /// Public and static, so changing it alters the timeout of every instance created
        /// afterwards and of existing ones too.
        /// </summary>
        public static int TASK_TIMEOUT = 10;
        
        public override bool   hasTimeout   { get { return true;         } }
        public override int    timeout      { get { return TASK_TIMEOUT; } }
       

        //--------------------------------------------------
        private void _startSpinner()
        {
            EtherGUI.LogicTasksWrap.queueSpinnerWindowTask(this);
        }
        
        private void _stopSpinner()
        {   
            EtherGUI.LogicTasksWrap.stopSpinnerWindowTask(this);
        }
        
        //--------------------------------------------------
        public sealed override bool handleTask()
        {
            // Runs internal steps until one returns true, which means finished. Before each
            // further step it rechecks canHandle and returns false if that check fails, so a
            // blocked step resumes from the same _state on a later call.
            while(_handleTaskInternal() == false)
            {
                if(canHandle() == false)
                    return false;
            }
            return true;   
        }
        
        string imageLoaded;

        SharedTypes.RemoteData rd;
        /// <summary>
        /// The remote-data request is kept in this field because later states read its remoteData.
        /// </summary>
        RequestRemoteDataTask task;

        private bool _handleTaskInternal()
        {
            switch(_state)
            {
                case State.Start:
                    _startSpinner();
                    _state = State.LoadRemoteData;
                    return false;

        	    case State.LoadRemoteData:

                    // Reuses a cached request when one exists. Adding it to dependencies ties this
                    // task to that request.
                    task = RequestRemoteDataTask.getCachedRequestOrCreate();
                    dependencies.Add(task);
                    _state = State.CheckConditions;
                
                    return false;

                case State.CheckConditions:

                    // Missing data or a timeout leads to Abort, so no image is loaded and no
                    // window is shown.
                    if (checkConditions(task.remoteData))
                        _state = State.LoadImage;
                    else
                        _state = State.Abort;

                    return false;

                case State.LoadImage:

                    // Busy while the image loads. The callback below clears the flag.
                    isExecuting = true;
                    

                    var imagesToBeLoaded = new System.Collections.Generic.List<string>();
                    imagesToBeLoaded.Add(task.remoteData.fbRewards.connectReward.imageLinkId);
                    
                    ImagesCache.Instance.LoadImagesToCache(
                        imagesToBeLoaded, 
                        (imgDict) => 
                    {                      
                        // A load that finishes after the timeout is ignored, leaving the state at
                        // LoadImage. The loaded image dictionary is not read here.
                        if(timedOut)
                            return;

                        _state    = State.ShowOffer;
                        isExecuting = false;
                    });

                    return false;

                case State.ShowOffer:
                

                    FacebookOfferWindow window;
                    window = EoUIRoot.get<FacebookOfferWindow>();
                    
                    window.fbConnectReward = task.remoteData.fbRewards.connectReward;

                    // The offer window is shown by a new plain ShowWindowTask queued with this
                    // task's order. This task then finishes through Abort.
                    GameCore.Session.TaskManager.addTask(new ShowWindowTask(window), order);

                    _state      = State.Abort;
                    isExecuting = false;

                    return false;

                // Terminal states, and the default for any other value, clear the busy flag and
                // report completion.
                case State.Abort:
                case State.Invalid:
                    isExecuting = false;
                    return true; 

                default:

                    isExecuting = false;
                    return true; 
            }
        }

        /// <summary>
        /// Rejects the data on timeout, or when the data, its fbRewards or its connectReward is
        /// null. Each case is logged.
        /// </summary>
        bool checkConditions(SharedTypes.RemoteData rd)
        {           
            if (timedOut)
            {
                Debug.Log("[ShowFacebookOfferWindowTask] Rewards receive timeout");
                return false;
            }
            
            if(rd == null)
            {
                Debug.Log ("[ShowFacebookOfferWindowTask] rd is null");
                return false;
            }
            
            if(rd.fbRewards == null)
            {
                Debug.Log ("[ShowFacebookOfferWindowTask] fbrewards is null");
                return false;
            }
            
            if(rd.fbRewards.connectReward == null)
            {
                Debug.Log ("[ShowFacebookOfferWindowTask] fbrewards is null");
                return false;
            }

       
            return true;
        }
        
        //--------------------------------------------------
        public override void removeTask()
        {
            // Stops the spinner that _startSpinner queued at Start, after the base removal.
            base.removeTask();
            _stopSpinner();
        }
    }
}
