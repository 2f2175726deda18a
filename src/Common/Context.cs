/*
 * Delegate receiving a name that can set its value and result by reference.
 */
using System;

namespace Common
{
	public delegate void Context(String theName, ref String theValue, ref Boolean theResult);
}
