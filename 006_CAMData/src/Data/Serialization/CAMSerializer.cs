using System.IO;
using devDept.Eyeshot.Entities;
using devDept.Geometry;
using ProtoBuf.Meta;
using CAMData.Geometry.Classes;

namespace CAMData.Data.Serialization
{
    /// <remarks>
    /// In order for this to work out of the box, all external  or otherwise inaccessable classes must be added to the serializer before the Serialize/Deserialize methods are called.
    /// This includes all sub-types of the entities. devDept does not use attributes on their entities so these all must be added manually
    /// </remarks>
    public static class CAMSerializer
    {
        #region private static fields
        /// <summary>
        /// Model where all of the eyeshot classes are baked in, as they are an external library and cannot
        /// (as far as I can tell) be decorated with individual attributes
        /// </summary>
        private static RuntimeTypeModel _devdeptSerializer;
        #endregion

        /// <summary>
        /// Runs once per AppDomain before first use, so every type is registered before any
        /// Serialize or Deserialize call.
        /// </summary>
        static CAMSerializer()
        {
            //baking the surrogate model happens once
            _devdeptSerializer = TypeModel.Create();
            SetupExternalTypes();
        }

        /// <summary>
        /// This sets up all of the external serializeable classes. External = not decorated with serailzable attributes at the class declaration
        /// </summary>
        private static void SetupExternalTypes()
        {
            // The subtype tags must not change once data is stored; changing them makes older
            // blobs unreadable.
            _devdeptSerializer.Add(typeof(ICurve), false)
                .AddSubType(1001, typeof(Arc))
                .AddSubType(1000, typeof(Line))
                .AddSubType(1002, typeof(CompositeCurve));
            // The field numbers form the wire format; renumbering them breaks existing data.
            _devdeptSerializer.Add(typeof(Point3D), false)
                .Add(1, "X")
                .Add(2, "Y")
                .Add(3, "Z");
            _devdeptSerializer.Add(typeof(Vector3D), false)
                .Add(1, "X")
                .Add(2, "Y")
                .Add(3, "Z");
            _devdeptSerializer.Add(typeof(Interval), false)
                .Add(1, "t0")
                .Add(2, "t1");
            // The surrogate is registered before Plane so that SetSurrogate can point at an
            // already-known type.
            _devdeptSerializer.Add(typeof(PlaneSerializationSurrogate), true);
            _devdeptSerializer.Add(typeof(Plane), false)
                .SetSurrogate(typeof(PlaneSerializationSurrogate));
            _devdeptSerializer.Add(typeof(Line), false)
                .Add(1, "StartPoint")
                .Add(2, "EndPoint")
                .AddSubType(2000, typeof(NSegment));
            // Plane is field 4 and goes through the surrogate registered above.
            _devdeptSerializer.Add(typeof(Arc), false)
                .Add(1, "Center")
                .Add(2, "Radius")
                .Add(3, "Domain")
                .Add(4, "Plane")
                .AddSubType(2001, typeof(NArc));
            _devdeptSerializer.Add(typeof(CompositeCurve), false)
                .Add(1, "CurveList")
                .AddSubType(2002, typeof(NCompositeCurve));
            // Subtype tag 2004 is used here for NText and again under MultilineText for
            // NMultilineText; each tag counts only within its own base type.
            _devdeptSerializer.Add(typeof(Text), false).Add(1, "InsertionPoint").Add(2, "TextString").Add(3, "Height").Add(4, "Plane").Add(5, "Alignment")
                .AddSubType(2003, typeof(MultilineText))
                .AddSubType(2004, typeof(NText));
            _devdeptSerializer.Add(typeof(MultilineText), false)
                .Add(1, "LineSpaceDistance")
                .Add(2, "Width")
                .AddSubType(2004, typeof(NMultilineText));



        }

        /// <summary>
        /// Main Serialize mehtod
        /// </summary>
        /// <typeparam name="T"></typeparam>
        /// <param name="destination"></param>
        /// <param name="instance"></param>
        public static void Serialize<T>(Stream destination, T instance)
        {
            // Only types registered in SetupExternalTypes, or carrying protobuf attributes, can be
            // written.
            _devdeptSerializer.Serialize(destination, instance);
        }

        /// <summary>
        /// Main Deserialize method
        /// </summary>
        /// <typeparam name="T"></typeparam>
        /// <param name="source"></param>
        public static T Deserialize<T>(Stream source)
        {
            // Reads from the current position of the stream; the caller must rewind it after
            // writing.
            return (T)_devdeptSerializer.Deserialize(source, null, typeof(T));
        }
    }
}
