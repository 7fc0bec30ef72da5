// Stand-in for Owin.IAppBuilder (package "Owin", not served): the builder a startup adds middleware to.
using System;
using System.Collections.Generic;

namespace Owin
{
    public interface IAppBuilder
    {
        /// <summary>Values shared between the host and the middleware (e.g. "host.OnAppDisposing").</summary>
        IDictionary<string, object> Properties { get; }

        /// <summary>Adds a middleware: a type whose constructor takes the next middleware, then args.</summary>
        IAppBuilder Use(object middleware, params object[] args);

        /// <summary>Chains the middleware added so far; the host asks for the first one.</summary>
        object Build(Type returnType);
    }
}
