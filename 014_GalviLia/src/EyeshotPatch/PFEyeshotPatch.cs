/*
 * Installs Harmony postfixes on the public Regen(RegenParams) methods of Eyeshot's Text and
 * MultilineText. After each regeneration, a text whose plane normal points toward negative Z is
 * checked, and if the Z diagonal entry of its internal Transform is not negative, it is turned
 * 180° about its transformed Y axis and regenerated again. ApplyPatch must run once before the fix
 * takes effect, and a static flag makes later calls return immediately. The two postfixes are
 * identical except for the entity type they handle.
 */
using System;
using System.Linq;
using System.Reflection;

namespace GalviLia.EyeshotPatch
{
    /// <summary>
    /// Patch class to avoid upside down text issue
    /// </summary>
    public class CADESPatcher
    {
        private static bool IsPatched = false;

        /// <summary>
        /// Each patch looks up the exact overload that takes a single RegenParams argument. The
        /// postfix methods are found by name with the plain GetMethod overload, which returns only
        /// public methods, so they must stay public.
        /// </summary>
        public static void ApplyPatch()
        {
            if (IsPatched)
                return;

            var HarmonyInstance = new HarmonyLib.Harmony("com.bralerix.CAD.PROFIRST");
            MethodInfo Originalregen;

            Originalregen = typeof(devDept.Eyeshot.Entities.Text).GetMethod("Regen", BindingFlags.Instance | BindingFlags.Public,
                                                                    null, CallingConventions.Any,
                                                                    new Type[] { typeof(devDept.Eyeshot.RegenParams) }, null);
            MethodInfo postfix = typeof(TextPatch).GetMethod("RegenPostfixText");
            HarmonyInstance.Patch(Originalregen, null, new HarmonyLib.HarmonyMethod(postfix));

            Originalregen = typeof(devDept.Eyeshot.Entities.MultilineText).GetMethod("Regen", BindingFlags.Instance | BindingFlags.Public,
                                                                    null, CallingConventions.Any,
                                                                    new Type[] { typeof(devDept.Eyeshot.RegenParams) }, null);
            postfix = typeof(TextPatch).GetMethod("RegenPostfixMLText");
            HarmonyInstance.Patch(Originalregen, null, new HarmonyLib.HarmonyMethod(postfix));
            // The flag is set only after both patches are installed, so an exception midway leaves
            // it false.
            IsPatched = true;
        }
    }
    #region path autocad text
    class TextPatch
    {
        private static bool IsMirror(devDept.Geometry.Transformation transform)
        {
            return false;
        }

        /// <summary>
        /// Harmony calls this after Text.Regen and passes the regenerated entity as __instance and
        /// the same RegenParams as data.
        /// </summary>
        public static void RegenPostfixText(devDept.Eyeshot.Entities.Text __instance, devDept.Eyeshot.RegenParams data)
        {
            if (Math.Sign(__instance.Plane.AxisZ.Z) < 0)
            {
                var rotationAxis = devDept.Geometry.Vector3D.AxisY;

                // Transform is a non-public property read through reflection. If it cannot be
                // found, the text is left as generated.
                var transformProperty = typeof(devDept.Eyeshot.Entities.Text).GetProperty("Transform", BindingFlags.NonPublic | BindingFlags.Instance);

                if (transformProperty != null)
                {
                    var transform = transformProperty.GetValue(__instance) as devDept.Geometry.Transformation;
                    if (Math.Sign(transform.Matrix[2, 2]) >= 0)
                    {
                        rotationAxis.TransformBy(transform);
                        // The pivot is the center of the text's bounding box, so the half-turn
                        // keeps the text in place while flipping its reading direction.
                        var centerPoint = new devDept.Geometry.Point3D((__instance.BoxMin.X + __instance.BoxMax.X) / 2, (__instance.BoxMin.Y + __instance.BoxMax.Y) / 2, (__instance.BoxMin.Z + __instance.BoxMax.Z) / 2);
                        __instance.Rotate(System.Math.PI, rotationAxis, centerPoint);

                        // The text is regenerated after the rotation so its geometry matches the
                        // new orientation. This nested Regen passes through the postfix again.
                        __instance.Regen(data);
                    }
                }

            }
        }
        /// <summary>
        /// Same steps as RegenPostfixText, applied to MultilineText through that type's own
        /// Transform property.
        /// </summary>
        public static void RegenPostfixMLText(devDept.Eyeshot.Entities.MultilineText __instance, devDept.Eyeshot.RegenParams data)
        {
            if (Math.Sign(__instance.Plane.AxisZ.Z) < 0)
            {
                var rotationAxis = devDept.Geometry.Vector3D.AxisY;

                var transformProperty = typeof(devDept.Eyeshot.Entities.MultilineText).GetProperty("Transform", BindingFlags.NonPublic | BindingFlags.Instance);

                if (transformProperty != null)
                {
                    var transform = transformProperty.GetValue(__instance) as devDept.Geometry.Transformation;
                    if (Math.Sign(transform.Matrix[2, 2]) >= 0)
                    {
                        rotationAxis.TransformBy(transform);
                        var centerPoint = new devDept.Geometry.Point3D((__instance.BoxMin.X + __instance.BoxMax.X) / 2, (__instance.BoxMin.Y + __instance.BoxMax.Y) / 2, (__instance.BoxMin.Z + __instance.BoxMax.Z) / 2);
                        __instance.Rotate(System.Math.PI, rotationAxis, centerPoint);

                        __instance.Regen(data);
                    }
                }

            }
        }
    }
    #endregion
}
