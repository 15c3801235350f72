/*
 * Exception types for a C++ module that fails to load, plus a process-wide stack of cleanup
 * handlers that run when the app domain unloads or the process exits.
 * ModuleLoadExceptionHandlerException carries a second, nested exception next to the inner one,
 * prints both in one framed text, and keeps the nested one through serialization.
 * ModuleUninitializer is created once by its static constructor, which subscribes it to both
 * shutdown events. AddHandler and the unload callback share one lock, so handlers cannot be pushed
 * while the stack is being run.
 */
#nullable enable
using System;
using System.Collections;
using System.Runtime.CompilerServices;
using System.Runtime.ConstrainedExecution;
using System.Runtime.Serialization;
using System.Security;
using System.Threading;

namespace CrtImplementationDetails {
   [Serializable]
   internal class ModuleLoadException : Exception {
      public const string Nested = "A nested exception occurred after the primary exception that caused the C++ module to fail to load.\n";
      protected ModuleLoadException(SerializationInfo info, StreamingContext context) : base(info, context) {}
      public ModuleLoadException(string message, Exception innerException) : base(message, innerException) {}
      public ModuleLoadException(string message) : base(message) {}

   }

   [Serializable]
   internal class ModuleLoadExceptionHandlerException : ModuleLoadException {
      /// <summary>
      /// Slot 0 takes the runtime type name, 1 the message, 2 the inner (primary) exception and 3
      /// the nested one, as filled in by ToString below.
      /// </summary>
      private const string formatString = "\n{0}: {1}\n--- Start of primary exception ---\n{2}\n--- End of primary exception ---\n\n--- Start of nested exception ---\n{3}\n--- End of nested exception ---\n";
      private Exception _nestedException;
      protected ModuleLoadExceptionHandlerException(SerializationInfo info, StreamingContext context) : base(info, context) {
         // The key "NestedException" must match the one written in GetObjectData, or a
         // deserialized copy loses its nested exception.
         NestedException = (Exception)info.GetValue("NestedException", typeof(Exception));
         GC.KeepAlive(this);
      }

      public ModuleLoadExceptionHandlerException(string message, Exception innerException, Exception nestedException) : base(message, innerException) {
         this.NestedException = nestedException;
      }

      public Exception NestedException {
         get {
            return this._nestedException;
         }
         set {
            this._nestedException = value;
         }
      }

      public override string ToString() {
         string[] args = new string[4];
         // A null inner or nested exception becomes an empty string, so the start and end markers
         // still print, with nothing between them.
         string innerText = base.InnerException?.ToString() ?? string.Empty;
         string nestedText = this.NestedException?.ToString() ?? string.Empty;
         args[0] = this.GetType().ToString();
         args[1] = this.Message ?? string.Empty;
         args[2] = innerText;
         args[3] = nestedText;
         string result = string.Format(formatString, args);
         GC.KeepAlive(this);
         return result;
      }

      [SecurityCritical]
      public override void GetObjectData(SerializationInfo info, StreamingContext context) {
         base.GetObjectData(info, context);
         info.AddValue("NestedException", this.NestedException, typeof(Exception));
         GC.KeepAlive(this);
      }

   }

   /// <summary>
   /// Being a Stack, enumeration yields handlers from the top, so they run in reverse order of
   /// registration.
   /// </summary>
   internal class ModuleUninitializer : Stack {
      private static object @lock;
      internal static ModuleUninitializer _ModuleUninitializer;
      [SecuritySafeCritical]
      internal void AddHandler(EventHandler handler) {
         bool lockTaken = false;
         // Enter takes lockTaken by reference and the finally releases the lock only when it was
         // actually taken, so a failed Enter never leads to an unmatched Exit.
         RuntimeHelpers.PrepareConstrainedRegions();
         try {
            RuntimeHelpers.PrepareConstrainedRegions();
            Monitor.Enter(@lock, ref lockTaken);
            // Preparing the delegate now means its code is ready before shutdown, when the handler
            // is invoked under the lock.
            RuntimeHelpers.PrepareDelegate(handler);
            Push(handler);
         }
         finally {
            if (lockTaken) {
               Monitor.Exit(@lock);
            }
         }
      }

      [SecurityCritical]
      static ModuleUninitializer() {
         // The lock is assigned before the instance is built, so it exists before any AddHandler
         // call.
         @lock = new object();
         ModuleUninitializer._ModuleUninitializer = new ModuleUninitializer();
      }

      [SecuritySafeCritical]
      private ModuleUninitializer() {
         EventHandler eventHandler = new EventHandler(SingletonDomainUnload);
         // The same callback listens to both events; running the handlers does not pop them, so
         // they stay on the stack afterwards.
         AppDomain.CurrentDomain.DomainUnload += eventHandler;
         AppDomain.CurrentDomain.ProcessExit += eventHandler;
      }

      [SecurityCritical]
      [PrePrepareMethod]
      private void SingletonDomainUnload(object? source, EventArgs arguments) {
         bool lockTaken = false;
         RuntimeHelpers.PrepareConstrainedRegions();
         try {
            RuntimeHelpers.PrepareConstrainedRegions();
            Monitor.Enter(@lock, ref lockTaken);
            // A handler that throws ends the loop and skips the handlers below it, while the
            // finally still releases the lock.
            for (IEnumerator enumerator = GetEnumerator(); enumerator.MoveNext(); ) {
               ((EventHandler)enumerator.Current!)(source, arguments);
            }
         }
         finally {
            if (lockTaken) {
               Monitor.Exit(@lock);
            }
         }
      }

   }
}
