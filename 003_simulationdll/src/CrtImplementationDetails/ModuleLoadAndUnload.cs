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
      private const string formatString = "\n{0}: {1}\n--- Start of primary exception ---\n{2}\n--- End of primary exception ---\n\n--- Start of nested exception ---\n{3}\n--- End of nested exception ---\n";
      private Exception _nestedException;
      protected ModuleLoadExceptionHandlerException(SerializationInfo info, StreamingContext context) : base(info, context) {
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
         string[] text = new string[4];
         string text2 = base.InnerException?.ToString() ?? string.Empty;
         string text3 = this.NestedException?.ToString() ?? string.Empty;
         text[0] = this.GetType().ToString();
         text[1] = this.Message ?? string.Empty;
         text[2] = text2 ?? string.Empty;
         string arg = text3 ?? string.Empty;
         text[3] = arg;
         string result2 = string.Format("\n{0}: {1}\n--- Start of primary exception ---\n{2}\n--- End of primary exception ---\n\n--- Start of nested exception ---\n{3}\n--- End of nested exception ---\n", text);
         GC.KeepAlive(this);
         return result2;
      }

      [SecurityCritical]
      public override void GetObjectData(SerializationInfo info, StreamingContext context) {
         base.GetObjectData(info, context);
         info.AddValue("NestedException", this.NestedException, typeof(Exception));
         GC.KeepAlive(this);
      }

   }

   internal class ModuleUninitializer : Stack {
      private static object @lock;
      internal static ModuleUninitializer _ModuleUninitializer;
      [SecuritySafeCritical]
      internal void AddHandler(EventHandler handler) {
         bool lockTaken = false;
         RuntimeHelpers.PrepareConstrainedRegions();
         try {
            RuntimeHelpers.PrepareConstrainedRegions();
            Monitor.Enter(@lock, ref lockTaken);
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
         @lock = new object();
         ModuleUninitializer._ModuleUninitializer = new ModuleUninitializer();
      }

      [SecuritySafeCritical]
      private ModuleUninitializer() {
         EventHandler eventHandler = new EventHandler(SingletonDomainUnload);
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
            for (IEnumerator enumerator = GetEnumerator(); enumerator.MoveNext(); ) {
               object? current = enumerator.Current;
               ((EventHandler)current!)(source, arguments);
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
