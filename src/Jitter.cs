/*
 * Pre-compiles methods before their first call by asking the runtime for each method's native
 * function pointer. It covers either every declared non-generic method of the given types or only
 * those marked with PrepareAttribute. Depending on Mode, the work runs on the caller's thread or
 * on a new lowest-priority thread. The optional callback runs after the work, on whichever thread
 * did it. Log, when set, receives each method's declaring type and name just before that method is
 * prepared.
 */
using System;
using System.Reflection;
using System.Threading;

public static class Jitter {

    /// <summary>
    /// A reused one-element array, so Prepare(Type) needs no allocation per call.
    /// </summary>
    private static Type[] OneType = new Type[1];

    /// <summary>
    /// In the thread modes Log is called from the worker thread.
    /// </summary>
    public static Action<string> Log = null;

    public static void Prepare(Type type, Mode mode,Action callback= null)
    {
        OneType[0] = type;
        PrepareMethods(OneType, mode,callback);
    }

    public static void Prepare(Type[] types , Mode mode,Action callback = null)
    {
        if (types == null)
            return;

        PrepareMethods(types, mode,callback);
    }

    public static void Prepare(Assembly assembly, Mode mode, Action callback = null)
    {
        if (assembly == null)
            return;

        PrepareMethods(assembly.GetTypes(), mode,callback);
    }

    private static void PrepareMethods(Type[] types, Mode mode, Action callback)
    {
        switch (mode)
        {
            case Mode.Marked:
                PrepareMethods(types, true);
                break;
            case Mode.MarkedInLowThread:
                PrepareMethodsInThread(types, true,callback);
                break;
            case Mode.All:
                PrepareMethods(types, false);
                break;
            case Mode.AllInLowThread:
                PrepareMethodsInThread(types, false,callback);
                break;
        }

        // The thread modes call the callback themselves after their work, so only the synchronous
        // modes call it here, and it never runs twice.
        if (mode == Mode.Marked || mode == Mode.All)
        {
            if (callback != null)
                callback();
        }
    }

    private static void PrepareMethodsInThread(Type[] types ,bool markedMethod,Action callback) {

        if (types == null)
            return;

        Thread thread = new Thread(() => {

            PrepareMethods(types,markedMethod);
            if(callback != null)
                callback();
        });

        thread.Name = "PreJittingThread";
        // Lowest priority keeps the background compilation from competing with the caller's
        // threads.
        thread.Priority = ThreadPriority.Lowest;
        thread.Start();
    }


    private static void PrepareMethods(Type[] types,bool markedMethod )
    {
        if (types == null)
            return;

        foreach (Type type in types)
        {
            // DeclaredOnly means inherited methods are prepared only when their declaring type is
            // in the list. GetMethods returns no constructors, so those are not prepared either.
            MethodInfo[] infos = type.GetMethods(BindingFlags.NonPublic | BindingFlags.Public | BindingFlags.Instance | BindingFlags.Static | BindingFlags.Static | BindingFlags.DeclaredOnly);
            foreach (MethodInfo methodInfo in infos)
            {
                if (markedMethod && !IsMarkedMethod(methodInfo))
                    continue;

                // An open generic method has no single native body to fetch, so it is skipped.
                if (methodInfo.IsGenericMethod)
                    continue;

                if (Log != null)
                    Log(methodInfo.DeclaringType.FullName + "::" + methodInfo.Name);

                // The returned pointer is discarded; the call is made only for the compilation it
                // triggers.
                methodInfo.MethodHandle.GetFunctionPointer();
            }
        }
    }


    private static bool IsMarkedMethod(MethodInfo methodInfo)
    {
        // Only an attribute placed on the method itself counts, because inherit is false.
        object[] list = methodInfo.GetCustomAttributes(typeof(PrepareAttribute), false);
        return (list != null && list.Length > 0);
    }


    public enum Mode
    {
        Marked,
        MarkedInLowThread,
        All,
        AllInLowThread
    }

    [AttributeUsage(AttributeTargets.Method)]
    public class PrepareAttribute : Attribute
    {

    }

}
