// Stand-in for the state-machine plug-in's component (PlayMakerFSM): holds one machine, starts it
// with the component and runs its actions on the engine's frames.
using HutongGames.PlayMaker;
using UnityEngine;

public class PlayMakerFSM : MonoBehaviour
{
    private Fsm m_fsm = new Fsm();

    public Fsm Fsm
    {
        get { return m_fsm; }
    }

    public FsmVariables FsmVariables
    {
        get { return m_fsm.Variables; }
    }

    private void Start()
    {
        m_fsm.Start();
    }

    private void Update()
    {
        m_fsm.Update();
    }

    private void LateUpdate()
    {
        m_fsm.LateUpdate();
    }
}
