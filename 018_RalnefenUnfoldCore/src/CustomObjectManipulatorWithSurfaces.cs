/*
 * Lets the user move, turn and scale a set of block references in an Eyeshot model from typed
 * values. The constructor stores a clone of each reference's starting transformation. Each Set
 * call rebuilds one matrix from all nine values and applies it on top of those stored placements,
 * so values replace each other instead of adding up. Apply makes the current placements the new
 * starting point and resets the values to identity. Text boxes learn of the new values through the
 * static event.
 */
using System.Collections.Generic;

using devDept.Eyeshot;
using devDept.Eyeshot.Entities;
using devDept.Geometry;

namespace RalnefenUnfoldCore
{
    /// <summary>
    /// Moves, turns and scales the selected block references of the object selection viewport;
    /// the values typed in the text boxes are applied on top of the original placement until
    /// Apply keeps them.
    /// </summary>
    public class CustomObjectManipulatorWithSurfaces
    {
        /// <summary>
        /// True only while the event is being raised, so a text box change handler can tell a
        /// change made by code from one typed by the user.
        /// </summary>
        public static bool IsUpdatingTextBoxes { get; set; }
        public static event ObjectTransformationCoeffEventHandler ObjectTransformationCoeffEH;

        private readonly Model _viewport;
        /// <summary>
        /// The starting transformation of each block reference. Every update is computed from
        /// these, not from the current placement.
        /// </summary>
        private readonly Dictionary<BlockReference, Transformation> _dOriginal = new Dictionary<BlockReference, Transformation>();
        private readonly CustomTransformation _transformation = new CustomTransformation();

        public CustomObjectManipulatorWithSurfaces(Model viewport, IEnumerable<BlockReference> lBlockReferences)
        {
            _viewport = viewport;
            foreach (BlockReference br in lBlockReferences)
                _dOriginal[br] = (Transformation)br.Transformation.Clone();
            // Sends the starting values (zeros and unit scales) to the text boxes.
            OnTransformationChanged();
        }

        public void SetTranslation(double dX, double dY, double dZ)
        {
            _transformation.TranslationX = dX;
            _transformation.TranslationY = dY;
            _transformation.TranslationZ = dZ;
            Update();
        }

        public void SetRotation(double dX, double dY, double dZ)
        {
            _transformation.RotationX = dX;
            _transformation.RotationY = dY;
            _transformation.RotationZ = dZ;
            Update();
        }

        public void SetScale(double dX, double dY, double dZ)
        {
            _transformation.ScaleX = dX;
            _transformation.ScaleY = dY;
            _transformation.ScaleZ = dZ;
            Update();
        }

        private Transformation GetTransformation()
        {
            CustomTransformation t = _transformation;
            // The rightmost factor acts first: scaling, then rotation about X, Y, Z in that order,
            // then translation. For example, rotation Z = 90 and translation X = 10 take the point
            // (1,0,0) to (0,1,0), then to (10,1,0).
            return new Translation(t.TranslationX, t.TranslationY, t.TranslationZ)
                * new Rotation(Utility.DegToRad(t.RotationZ), Vector3D.AxisZ)
                * new Rotation(Utility.DegToRad(t.RotationY), Vector3D.AxisY)
                * new Rotation(Utility.DegToRad(t.RotationX), Vector3D.AxisX)
                * new Scaling(t.ScaleX, t.ScaleY, t.ScaleZ);
        }

        private void Update()
        {
            Transformation t = GetTransformation();
            foreach (KeyValuePair<BlockReference, Transformation> item in _dOriginal)
                item.Key.Transformation = t * item.Value;
            // Regen rebuilds the entities with their new transformations, and Invalidate redraws
            // the view.
            _viewport.Entities.Regen();
            _viewport.Invalidate();
        }

        /// <summary>
        /// The current placement becomes the original one and the text boxes go back to zero.
        /// </summary>
        public void Apply()
        {
            // The loop runs over a copy of the keys, so it does not enumerate the dictionary while
            // writing into it.
            foreach (BlockReference br in new List<BlockReference>(_dOriginal.Keys))
                _dOriginal[br] = (Transformation)br.Transformation.Clone();
            // Zero moves and angles with unit scales give the identity matrix, so a later Set call
            // starts from the placement just kept.
            _transformation.TranslationX = _transformation.TranslationY = _transformation.TranslationZ = 0;
            _transformation.RotationX = _transformation.RotationY = _transformation.RotationZ = 0;
            _transformation.ScaleX = _transformation.ScaleY = _transformation.ScaleZ = 1;
            OnTransformationChanged();
        }

        private void OnTransformationChanged()
        {
            IsUpdatingTextBoxes = true;
            ObjectTransformationCoeffEH?.Invoke(_transformation);
            IsUpdatingTextBoxes = false;
        }
    }
}
