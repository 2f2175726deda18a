/*
 * Gives a disposable object for using blocks; creating and disposing it performs no work.
 */
using System;
using UnityEngine;

namespace DebugUtils
{
    class UnityScopeProfiler : IDisposable
    {
        public UnityScopeProfiler(string name)
        {
            
        }

        public void Dispose()
        {
           
        }
    }
}
