/*
 * Delegate for a command callback taking an untyped sender and a data object.
 */
using System;

namespace Common
{
    public delegate void CommandHandler(Object theSender, Object theData);
}
