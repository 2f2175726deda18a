/*
 * Exception type that only passes its message text to Exception.
 */
using UnityEngine;
using System;

namespace Social
{
	public class OpenGraphException : Exception {
		public OpenGraphException(string Text) : base ( Text ){
			
		}
	}
}
