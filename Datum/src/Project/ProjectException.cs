/*
 * Exception type for project data failures, carrying only a message.
 */
using System;

namespace Datum.Project
{
	internal class ProjectException : Exception
	{
		public ProjectException(string message) : base(message)
		{
		}
	}
}
