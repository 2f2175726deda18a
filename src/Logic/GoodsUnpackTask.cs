/*
 * Opens goods packages held in mailbox entries one at a time, as a state machine stepped by
 * handleTask. Each pass dequeues a package and plays a purchase sound. An empty package deletes
 * its mail and ends the task; otherwise the unpack window is shown. The window's callback writes
 * the remaining content back to the mailbox entry or removes the entry, then loops to the next
 * package or ends. The aborted state fires the shared onAborted hook, refreshes store data and
 * reports completion by returning true.
 */
using System.Collections.Generic;
using SharedTypes;
using UnityEngine;
using Audio;
using Common.Logger;

namespace Logic
{
    /// <summary>
    /// handle unpack of goods.
    /// </summary>
    public class GoodsUnpackTask : LogicTask
    {
        /// <summary>
		/// Called when this unpack task ends.
		/// </summary>
        public static System.Action onAborted = null;

        private enum UnpackStates
        {
            getNext,
            extractContent,
            proposeNext,
            aborted,
        }

        private static readonly Logger _log = Logger.get(typeof(GoodsUnpackTask), false);
        private UnpackStates m_state = UnpackStates.getNext;

        private KeyValuePair<MailboxEntry, GoodsPackage> goodsMail;
        private Queue<KeyValuePair<MailboxEntry, GoodsPackage>> m_goodsQueue = new Queue<KeyValuePair<MailboxEntry, GoodsPackage>>();
        private Queue<IGoods> goods_queue = new Queue<IGoods>();

        /// <summary>
        /// The task may run only while no ShowUnitWindowTask is queued and no ShowWindowTask or
        /// ShowSpinnerWindowTask is present. The boolean arguments are passed to hasTaskOfType as
        /// given.
        /// </summary>
        public override bool canHandle()
        {
            bool canHandle = base.canHandle() && !GameCore.Session.TaskManager.hasTaskOfType<ShowUnitWindowTask>(false)
                                            && !GameCore.Session.TaskManager.hasTaskOfType<ShowWindowTask, ShowSpinnerWindowTask>(true);
            return canHandle;
        }

        public GoodsUnpackTask(MailboxEntry mailboxEntry, GoodsPackage goods)
        {
            // A dictionary keyed by mailbox entry holds one pair per key, so repeated passes
            // set the same entry when quantity exceeds 1.
            var dict_param = new Dictionary<MailboxEntry, GoodsPackage>();
            for (int i = 0; i < goods.quantity; i++)
            {
                dict_param[mailboxEntry] = goods;
            }
            _enqueue(dict_param);
        }

        /// <summary>
        /// Each dictionary pair becomes one queued package, in the dictionary's enumeration order.
        /// </summary>
        public GoodsUnpackTask(Dictionary<MailboxEntry, GoodsPackage> goodsDict)
        {
            _enqueue(goodsDict);
        }

        public override bool isExecuting { get; set; }


        private void _enqueue(Dictionary<MailboxEntry, GoodsPackage> goodsDict)
        {
            foreach (var kvp in goodsDict)
            {
                m_goodsQueue.Enqueue(kvp);
            }
        }

        private void _clearMessage(MailboxEntry me)
        {
            UserData.Stats.MailBox.Remove(me);
            return;
        }

        public override string getDebug()
        {
            return m_state.ToString();
        }

        public override bool handleTask()
        {
            GoodsUnpackWindow goodsUnpackWindow;
            switch (m_state)
            {
                case UnpackStates.getNext:

                    // Dequeue throws on an empty queue, so a task built from an empty dictionary
                    // fails on its first pass.
                    goodsMail = m_goodsQueue.Dequeue();
                    switch (goodsMail.Value.resourceType)
                    {
                        // FREE packages play the free purchase sound; every other resource type
                        // plays the normal purchase sound.
                        case UserResource.FREE:
                            SoundManager.Singleton.PlaySoundOneShot(MgSound.SHOP_PURCHASE_FREE);
                            break;
                        default:
                            SoundManager.Singleton.PlaySoundOneShot(MgSound.SHOP_PURCHASE);
                            break;
                    }

                    // An empty package deletes its mail and ends the whole task, even when more
                    // packages are still queued.
                    if (goodsMail.Value.content.Count == 0)
                    {
                        _clearMessage(goodsMail.Key);
                        m_state = UnpackStates.aborted;
                    }
                    else
                    {
                        m_state = UnpackStates.extractContent;
                    }

                    // Returning false keeps the task alive, so the new state is handled on a later
                    // call.
                    return false;

                case UnpackStates.extractContent:

                    goodsUnpackWindow = EoUIRoot.get<GoodsUnpackWindow>();
                    goodsUnpackWindow.show(UIWindow.WindowMode.Animated);

                    // The callback checks goodsMail's content again when the window finishes. If
                    // it is now empty, the mail is removed; otherwise the current content is
                    // serialized back into the entry with the same Id.
                    goodsUnpackWindow.SetContent(goodsMail, delegate ()
                    {
                        if (goodsMail.Value.content.Count == 0)
                        {
                            _clearMessage(goodsMail.Key);
                        }
                        else
                        {
                            UserData.Stats.MailBox.UpdateMailboxEntry(Spark.Serialize(goodsMail.Value), goodsMail.Key.Id);
                        }

                        if (m_goodsQueue.Count > 0)
                        {
                            // Clearing isExecuting lets the next call run getNext for the
                            // following package.
                            isExecuting = false;
                            m_state = UnpackStates.getNext;
                        }
                        else
                        {
                            isExecuting = false;
                            // The window stays open between packages and is hidden only after the
                            // last one.
                            goodsUnpackWindow.hide(UIWindow.WindowMode.Animated);
                            m_state = UnpackStates.aborted;
                        }
                    });
                    // Set after SetContent, so the task waits for the window callback before it
                    // advances.
                    isExecuting = true;
                    return false;

                case UnpackStates.proposeNext:
                    isExecuting = true;
                    var msg = Veltelix.Common.TextStorage.GetText("propose_unwrap_next");
                    var trueMsg = Veltelix.Common.TextStorage.GetText("agree_unwrap");
                    var falseMsg = Veltelix.Common.TextStorage.GetText("disagree_unwrap");
                    System.Action trueCallback = () =>
                    {
                        isExecuting = false;
                        m_state = UnpackStates.getNext;
                    };

                    System.Action falseCallback = () =>
                    {
                        isExecuting = false;
                        m_state = UnpackStates.aborted;
                    };

                    EtherGUI.LogicTasksWrap.queueDialogMessageTask(msg, trueMsg, falseMsg, trueCallback, falseCallback);
                    return false;

                case UnpackStates.aborted:
                    // onAborted is static, so it is shared by every unpack task.
                    if (onAborted != null)
                    {
                        onAborted();
                    }
					
					MetagameGui.CheckAndRefreshStoreData();
                    isExecuting = false;
                    return true;

                default:
                    throw new System.Exception("Unreacheable code in GoodsUnpackTask");

            }
        }
    }
}
