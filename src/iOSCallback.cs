/*
 * Wraps delegates of zero to three arguments so callers can run them through InvokeCallback and
 * look up that method's name. The first three forms return the name as a static, null-terminated
 * ASCII byte array. The three-argument form instead returns a plain string, a full signature and
 * its argument count.
 */
using System;

public class iOSCallback
{	
    public Action callback;
    public void InvokeCallback() {
        // Calls the delegate directly, so an unset callback throws NullReferenceException.
        callback();
    }
    static byte[] m_callbackBytes = System.Text.Encoding.ASCII.GetBytes("InvokeCallback" + '\0');
    public byte[] callbackName { get { return m_callbackBytes; } }
}

public class iOSCallback<T>
{	
    public Action<T> callback;
    public void InvokeCallback(T  field1) {
        callback(field1);
    }
    static byte[] m_callbackBytes = System.Text.Encoding.ASCII.GetBytes("InvokeCallback" + '\0');
    public byte[] callbackName { get { return m_callbackBytes; } }
}

public class iOSCallback<T1, T2>
{	
    public Action<T1, T2> callback;
    public void InvokeCallback(T1 field1, T2 field2) {
        callback(field1, field2);
    }
    static byte[] m_callbackBytes = System.Text.Encoding.ASCII.GetBytes("InvokeCallback" + '\0');
    public byte[] callbackName { get { return m_callbackBytes; } }
}

public class iOSCallback<T1, T2, T3>
{	
    public Action<T1, T2, T3> callback;
    public void InvokeCallback(T1 field1, T2 field2, T3 field3) {
        callback(field1, field2, field3);
    }
    public string callbackName { get { return "InvokeCallback"; } }
    /// <summary>
    /// Example: iOSCallback&lt;int,string,bool&gt; gives
    /// "iOSCallback`3:InvokeCallback(System.Int32),(System.String),(System.Boolean)".
    /// </summary>
    public string callbackFullName { get { return this.GetType().Name + ":InvokeCallback(" 
            + typeof(T1) + "),(" + typeof(T2) + "),(" + typeof(T3) + ")"; } }
    public int argsCount { get { return 3; } }
}
