/*
 * Runs named, repeating timers from one MonoBehaviour. Timers live in a static dictionary keyed by
 * identifier, filled through AddTimer and read with GetTimer. The first TimerManager to wake
 * advances all of them every frame while UpdateEnabled is set. Each timer counts seconds up to its
 * limit, then wraps to zero and fires its end callback, and it fires its begin callback again when
 * the next cycle starts.
 */
using System;
using System.Collections.Generic;

using UnityEngine;

public class TimerManager : MonoBehaviour
{
    /// <summary>
    /// Set to true when the first manager wakes; turning it off pauses every timer at once.
    /// </summary>
    public static bool UpdateEnabled { get; set; }
    
    public interface ITimer   
    { 
        bool IsActive { get; set; } 
        int CurrentTime { get; set; }
        int TimeLimit { get; set; }
        int TimeLeft { get; }

        void Reset(); 
    }
    
    
    private class Timer : ITimer
    {
        
        public Timer(string identifier, int timeLimit) 
        { 
            m_identifier = identifier; 
            m_timeLimit = timeLimit; 
        }
        
        
        
        public bool IsActive
        {
            get { return m_isActive; }
            set { m_isActive = value; } 
        }

        public Action OnBegin
        {
            get;
            set;
        }
        
        public Action OnEnd
        {
            get;
            set;
        }
        
        public Action<ITimer> OnUpdate
        {
            get;
            set;
        }
        
        /// <summary>
        /// Time is kept as float seconds but read truncated to whole seconds, so 2.9 reads as 2;
        /// setting clamps to 0..TimeLimit with a warning.
        /// </summary>
        public int CurrentTime
        {
            get { return (int)m_currentTime; }
            set 
            {
                m_currentTime = value;
                if ( m_currentTime < 0.0f )
                {
                    Debug.LogWarning("Timer " + m_identifier + ": currentTime < 0");
                    m_currentTime = 0.0f;
                }
                if ( m_currentTime > TimeLimit ) 
                {
                    Debug.LogWarning("Timer " + m_identifier + ": currentTime > TimeLimit");
                    m_currentTime = TimeLimit;
                }
            }
            
        }
        
        public int TimeLimit 
        {
            get { return m_timeLimit; }
            set { m_timeLimit = value; }
        }

        public int TimeLeft
        {
            get { return TimeLimit - CurrentTime; }
        }

        public void Reset()
        {
            m_currentTime = 0.0f;
        }
        
        public void Update()
        {
            // OnUpdate runs every frame, even while the timer is inactive.
            if (OnUpdate != null)
                OnUpdate(this);

            if (!IsActive)
                return;

            // Begin fires only while the stored time is exactly zero, on the first active frame
            // and after each wrap or Reset.
            if ( m_currentTime == 0.0f && OnBegin != null )
                OnBegin();
            
            m_currentTime += Time.deltaTime;
            // Example: with limit 3 and 3.02 seconds accumulated, the check sees 3, so the timer
            // wraps to zero, dropping the 0.02, and fires OnEnd.
            if ( CurrentTime >= TimeLimit )
            {
                CurrentTime = 0;
                
                if ( OnEnd != null )
                    OnEnd();
            }
        }
        
        
        private int m_timeLimit = 1;
        private float m_currentTime = 0;
        
        private string m_identifier = string.Empty;
        private bool m_isActive = true;
    }
    
    
    
    private void Awake()
    {
        // Only the first manager becomes active; a later one stays invalid, so its Update does
        // nothing and timers are not advanced twice.
        if (m_instance != null)
        {
            Debug.LogWarning("TimerManager already exist");
            return;
        }
        
        m_instance = this;
        m_isValid = true;
        UpdateEnabled = true;
    }
    
    private void Update()
    {
        if (!m_isValid || !UpdateEnabled)
            return;

        // Callbacks run inside this loop, so adding or clearing timers from them changes the
        // dictionary during enumeration, which Dictionary rejects with an
        // InvalidOperationException.
        foreach ( var item in m_timers)
            item.Value.Update();
    }
    
    
    public static ITimer AddTimer(string identifier, int timeLimit, Action onBegin, Action onEnd, Action<ITimer> onUpdate)
    {
        if (timeLimit <= 0)
        {
            Debug.LogError("TimeLimit should be greater then zero");
            return null;
        }
        
        Timer findTimer = null;
        // A duplicate identifier is only logged; the new timer replaces the old one, which stops
        // being updated.
        if (m_timers.TryGetValue(identifier, out findTimer))
            Debug.LogError("Timer with identifier " + identifier + " already exist");
        
        findTimer = new Timer(identifier, timeLimit);
        findTimer.OnBegin = onBegin;
        findTimer.OnEnd = onEnd;
        findTimer.OnUpdate = onUpdate;
        m_timers[identifier] = findTimer;
        
        return findTimer;
    }
    
    public static void ClearTimers()
    {
        m_timers.Clear();
        Debug.Log("timers removed");
    }
    
    public static ITimer GetTimer(string identifier)
    {
        Timer findTimer = null;
        if (!m_timers.TryGetValue(identifier, out findTimer))
            Debug.LogError("Timer with identifier " + identifier + " not exist");
        
        return findTimer;
    }
    
    
    
    private bool m_isValid;
    private static TimerManager m_instance = null;
    private static Dictionary<string, Timer> m_timers = new Dictionary<string, Timer>();
}
