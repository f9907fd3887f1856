/*
 * Declares the pipeline's exception hierarchy: PipelineException is the common base, with three
 * subclasses for connection, missing-content and disk-space failures, so callers can catch either
 * the base type or one specific case.
 */
using System;
using System.Runtime.Serialization;

namespace Zenmetor.DynamicContentPipeline
{
	
	/// <summary>
	/// Generic exception thrown to indicate any abnormal pipeline situations and allow the 
	/// developer to handle or work around the issues as they see fit.
	/// </summary>
	[Serializable]
	public class PipelineException : Exception
	{
		/// <summary>
		/// Each class repeats the four standard exception constructors because constructors are not
		/// inherited in C#.
		/// </summary>
		public PipelineException() {}
		public PipelineException(string message) : base(message) {}
		public PipelineException(string message, Exception innerException) : base(message, innerException) {}
		/// <summary>
		/// Used when the exception is rebuilt from serialized data; each subclass repeats it so its
		/// [Serializable] marking still works across that round trip.
		/// </summary>
		protected PipelineException(SerializationInfo info, StreamingContext context) : base(info, context) {}
	}
	
	[Serializable]
	public class BadInternetConnectionException : PipelineException
	{
		public BadInternetConnectionException() {}
		public BadInternetConnectionException(string message) : base(message) {}
		public BadInternetConnectionException(string message, Exception innerException) : base(message, innerException) {}
		protected BadInternetConnectionException(SerializationInfo info, StreamingContext context) : base(info, context) {}
	}
	
	[Serializable]
	public class ContentNotFoundException : PipelineException
	{
		public ContentNotFoundException() {}
		public ContentNotFoundException(string message) : base(message) {}
		public ContentNotFoundException(string message, Exception innerException) : base(message, innerException) {}
		protected ContentNotFoundException(SerializationInfo info, StreamingContext context) : base(info, context) {}
	}
	
	/// <summary>
	/// Derives from PipelineException, so a catch for the base type also catches this one.
	/// </summary>
	[Serializable]
	public class DiskOutOfFreeSpaceException : PipelineException
	{
		public DiskOutOfFreeSpaceException() {}
		public DiskOutOfFreeSpaceException(string message) : base(message) {}
		public DiskOutOfFreeSpaceException(string message, Exception innerException) : base(message, innerException) {}
		protected DiskOutOfFreeSpaceException(SerializationInfo info, StreamingContext context) : base(info, context) {}
	}

}
