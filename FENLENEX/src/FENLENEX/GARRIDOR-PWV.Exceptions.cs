/*
 * Declares one argument-free exception, thrown when the left and right leg median delays differ by
 * 5 or more.
 */
using System;

namespace FENLENEX
{
	public static class Exceptions
	{
		public class LeftRightLegDifferenceTooGreatException : Exception
		{
			/// <summary>
			/// Attaches no custom message or data, so only the type identifies the failure.
			/// </summary>
			public LeftRightLegDifferenceTooGreatException()
			{
			}
		}
	}
}
