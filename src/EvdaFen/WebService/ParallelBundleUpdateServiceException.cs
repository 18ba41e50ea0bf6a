/*
 * An exception type that adds only a message constructor to Exception.
 */
using System;

namespace EvdaFen.WebService
{
	public class ParallelBundleUpdateServiceException : Exception
	{
		public ParallelBundleUpdateServiceException(string message) : base(message)
		{
		}
	}
}
