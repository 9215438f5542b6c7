// Stand-in for the ODA Teigha .NET library (Teigha.Core): activation, system services, streams,
// result buffers and the geometry value types the project calls.
using System;
using System.IO;

namespace Teigha.Core
{
    public static class Globals
    {
        /// <summary>Records the activation data handed by the caller; the stand-in checks nothing.</summary>
        public static void odActivate(string userInfo, string userSignature)
        {
            ActivatedUserInfo = userInfo;
        }

        internal static string ActivatedUserInfo { get; private set; }
    }

    public enum FileAccessMode
    {
        kFileRead = 0x40000000
    }

    public enum FileShareMode
    {
        kShareDenyNo = 0x40
    }

    public class OdStreamBuf : IDisposable
    {
        internal OdStreamBuf(string fileName)
        {
            FileName = fileName;
        }

        internal string FileName { get; private set; }

        /// <summary>
        /// Dispose does nothing in this stub; in Teigha it releases the native stream.
        /// </summary>
        public void Dispose()
        {
        }
    }

    public class RxSystemServicesImpl : IDisposable
    {
        public OdStreamBuf createFile(string fileName, FileAccessMode accessMode, FileShareMode shareMode)
        {
            if (accessMode == FileAccessMode.kFileRead && !File.Exists(fileName))
            {
                throw new FileNotFoundException("File not found", fileName);
            }
            return new OdStreamBuf(fileName);
        }

        public void Dispose()
        {
        }
    }

    public class OdRxClass
    {
        internal OdRxClass(string name, OdRxClass parent)
        {
            Name = name;
            Parent = parent;
        }

        internal string Name { get; private set; }
        internal OdRxClass Parent { get; private set; }

        internal bool IsDerivedFrom(OdRxClass other)
        {
            for (OdRxClass c = this; c != null; c = c.Parent)
            {
                if (c == other) return true;
            }
            return false;
        }
    }

    public class OdRxObject : IDisposable
    {
        internal virtual OdRxClass RxClass { get { return null; } }

        public bool isKindOf(OdRxClass cls)
        {
            // In this stub, RxClass is null unless a subclass overrides it, so isKindOf then gives
            // false. In Teigha, every object reports its class.
            return RxClass != null && RxClass.IsDerivedFrom(cls);
        }

        public virtual void Dispose()
        {
        }
    }

    /// <summary>A chain of (group code, value) pairs, as DXF extended data is stored.</summary>
    public class OdResBuf
    {
        private int _restype;
        private object _value;
        private OdResBuf _next;

        public static OdResBuf newRb(int restype, string value)
        {
            return new OdResBuf { _restype = restype, _value = value };
        }

        internal static OdResBuf NewRb(int restype, object value)
        {
            return new OdResBuf { _restype = restype, _value = value };
        }

        public int restype()
        {
            return _restype;
        }

        public string getString()
        {
            return _value == null ? null : Convert.ToString(_value, System.Globalization.CultureInfo.InvariantCulture);
        }

        public OdResBuf next()
        {
            return _next;
        }

        public OdResBuf setNext(OdResBuf next)
        {
            _next = next;
            return next;
        }
    }

    public class OdGePoint3d
    {
        public double x;
        public double y;
        public double z;

        public OdGePoint3d(double x, double y, double z)
        {
            this.x = x;
            this.y = y;
            this.z = z;
        }
    }

    public class OdGeScale3d
    {
        public double sx = 1;
        public double sy = 1;
        public double sz = 1;

        public OdGeScale3d(double sx, double sy, double sz)
        {
            this.sx = sx;
            this.sy = sy;
            this.sz = sz;
        }
    }
}
