/*
 * Thrown when client calls are made before ProjectClient.Init has run.
 */
using System;

namespace Project.Client.Exceptions
{
	public class ProjectUnitializedException : Exception
    {
       public ProjectUnitializedException() {}
    }
}
