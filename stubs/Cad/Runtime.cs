// Stand-in of the CAD .NET API (AutoCAD and nanoCAD): command attributes, the extension application, runtime classes and errors.
#if NANOCAD
namespace Teigha.Runtime
#else
namespace Autodesk.AutoCAD.Runtime
#endif
{
    using System;
    using System.Collections.Generic;
#if NANOCAD
    using Teigha.DatabaseServices;
#else
    using Autodesk.AutoCAD.DatabaseServices;
#endif

    [Flags]
    public enum CommandFlags
    {
        Modal = 0,
        Transparent = 1,
        UsePickSet = 2,
        Redraw = 4,
        NoPaperSpace = 8,
        NoTileMode = 16,
        Session = 32,
        NoUndoMarker = 64,
        NoHistory = 128,
    }

    /// <summary>Marks a method as a command; the host runs it by its global name.</summary>
    [AttributeUsage(AttributeTargets.Method, AllowMultiple = true)]
    public sealed class CommandMethodAttribute : Attribute
    {
        public CommandMethodAttribute(string globalName)
            : this(null, globalName, null, CommandFlags.Modal)
        {
        }

        public CommandMethodAttribute(string globalName, CommandFlags flags)
            : this(null, globalName, null, flags)
        {
        }

        public CommandMethodAttribute(string groupName, string globalName, CommandFlags flags)
            : this(groupName, globalName, null, flags)
        {
        }

        public CommandMethodAttribute(string groupName, string globalName, string localizedNameId, CommandFlags flags)
        {
            GroupName = groupName;
            GlobalName = globalName;
            LocalizedNameId = localizedNameId;
            Flags = flags;
        }

        public string GroupName { get; }

        public string GlobalName { get; }

        public string LocalizedNameId { get; }

        public CommandFlags Flags { get; }
    }

    /// <summary>Marks a method as a LISP function.</summary>
    [AttributeUsage(AttributeTargets.Method, AllowMultiple = true)]
    public sealed class LispFunctionAttribute : Attribute
    {
        public LispFunctionAttribute(string globalName)
        {
            GlobalName = globalName;
        }

        public string GlobalName { get; }
    }

    /// <summary>An add-in class that the host initializes when it loads the assembly.</summary>
    public interface IExtensionApplication
    {
        void Initialize();

        void Terminate();
    }

    /// <summary>Errors of the drawing database; the message is the status name with the prefix "e".</summary>
    public enum ErrorStatus
    {
        OK = 0,
        NotApplicable = 3,
        InvalidInput = 4,
        AmbiguousInput = 5,
        MismatchObject = 6,
        NullExtents = 7,
        NotImplementedYet = 8,
        KeyNotFound = 9,
        DuplicateRecordName = 10,
        InvalidIndex = 11,
        WasErased = 12,
        NotOpenForWrite = 13,
        NullObjectId = 14,
        WrongDatabase = 15,
        NotInDatabase = 16,
        AlreadyInDb = 17,
        NoActiveTransactions = 18,
        InvalidKey = 19,
        OutOfRange = 20,
        UserBreak = 21,
        OnLockedLayer = 22,
        FileNotFound = 23,
        NoInputFiler = 24,
    }

    public class Exception : System.Exception
    {
        public Exception()
            : this(ErrorStatus.NotApplicable)
        {
        }

        public Exception(ErrorStatus errorStatus)
            : base("e" + errorStatus)
        {
            ErrorStatus = errorStatus;
        }

        public Exception(ErrorStatus errorStatus, string message)
            : base("e" + errorStatus + (string.IsNullOrEmpty(message) ? string.Empty : ": " + message))
        {
            ErrorStatus = errorStatus;
        }

        public ErrorStatus ErrorStatus { get; }
    }

    /// <summary>Base of the objects that may be disposed.</summary>
    public abstract class DisposableWrapper : IDisposable
    {
        public bool IsDisposed { get; private set; }

        public IntPtr UnmanagedObject => IntPtr.Zero;

        public void Dispose()
        {
            if (IsDisposed)
                return;
            IsDisposed = true;
            DeleteUnmanagedObject();
        }

        protected virtual void DeleteUnmanagedObject()
        {
        }
    }

    /// <summary>Base of the runtime objects: gives their class.</summary>
    public abstract class RXObject : DisposableWrapper, ICloneable
    {
        public static RXClass GetClass(Type type) => RXClass.Of(type);

        public virtual object Clone() => MemberwiseClone();
    }

    /// <summary>The runtime class of an object type: its name and its DXF name.</summary>
    public sealed class RXClass
    {
        private static readonly Dictionary<Type, RXClass> Classes = new Dictionary<Type, RXClass>();

        private RXClass(Type type)
        {
            Type = type;
        }

        internal Type Type { get; }

        /// <summary>Class name: "AcDb" and the type's name.</summary>
        public string Name => "AcDb" + Type.Name;

        /// <summary>The DXF name of the type's objects ("LINE", "LWPOLYLINE", ...).</summary>
        public string DxfName => DxfNames.Of(Type);

        public RXClass MyParent => Type.BaseType == null || Type.BaseType == typeof(RXObject) ? null : Of(Type.BaseType);

        public bool IsDerivedFrom(RXClass other) => other != null && other.Type.IsAssignableFrom(Type);

        internal static RXClass Of(Type type)
        {
            lock (Classes)
            {
                if (!Classes.TryGetValue(type, out var c))
                {
                    c = new RXClass(type);
                    Classes.Add(type, c);
                }

                return c;
            }
        }

        public override string ToString() => Name;
    }
}
