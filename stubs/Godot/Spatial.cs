// Stand-in for the Godot 3 engine's C# API (no engine here): 3D nodes. Transforms are real math;
// there is no renderer or physics engine, so meshes, bodies and areas only keep their state.
using System.Collections.Generic;

namespace Godot
{
    public class Spatial : Node
    {
        Vector3 translation, rotation, scale = Vector3.One;
        bool toplevel;
        public bool Visible { get; set; } = true;

        public Vector3 Translation { get => translation; set => translation = value; }
        public Vector3 Rotation { get => rotation; set => rotation = value; }
        public Vector3 RotationDegrees
        {
            get => rotation * (180f / Mathf.Pi);
            set => rotation = value * (Mathf.Pi / 180f);
        }
        public Vector3 Scale { get => scale; set => scale = value; }

        /// <summary>The local transform: rotation from the Euler angles (YXZ), then the scale.</summary>
        public Transform Transform
        {
            get
            {
                var b = new Basis(rotation);
                b.x *= scale.x; b.y *= scale.y; b.z *= scale.z;
                return new Transform(b, translation);
            }
            set
            {
                translation = value.origin;
                scale = new Vector3(value.basis.x.Length(), value.basis.y.Length(), value.basis.z.Length());
                rotation = value.basis.Orthonormalized().GetEuler();
            }
        }

        Spatial ParentSpatial => toplevel ? null : GetParent() as Spatial;

        public Transform GlobalTransform
        {
            get => ParentSpatial == null ? Transform : ParentSpatial.GlobalTransform * Transform;
            set => Transform = ParentSpatial == null ? value : ParentSpatial.GlobalTransform.AffineInverse() * value;
        }

        /// <summary>Inside the tree the node keeps where it stands in the world.</summary>
        public void SetAsToplevel(bool enable)
        {
            if (IsInsideTree())
            {
                var global = GlobalTransform;
                toplevel = enable;
                GlobalTransform = global;
            }
            else toplevel = enable;
        }

    }

    public class Camera : Spatial { }

    public class BoneAttachment : Spatial
    {
        public string BoneName { get; set; } = "";
    }

    public class Skeleton : Spatial
    {
        readonly Dictionary<int, Transform> customPoses = new Dictionary<int, Transform>();
        public void SetBoneCustomPose(int boneIdx, Transform customPose) => customPoses[boneIdx] = customPose;
        public Transform GetBoneCustomPose(int boneIdx) => customPoses.TryGetValue(boneIdx, out var t) ? t : Transform.Identity;
    }

    public class MeshInstance : Spatial
    {
        readonly Dictionary<int, Material> surfaceMaterials = new Dictionary<int, Material>();
        public Mesh Mesh { get; set; }
        public Material GetSurfaceMaterial(int surface) => surfaceMaterials.TryGetValue(surface, out var m) ? m : null;
        public void SetSurfaceMaterial(int surface, Material material) => surfaceMaterials[surface] = material;
        internal override void _StubBlank() => SetSurfaceMaterial(0, new ShaderMaterial());
    }

    /// <summary>Its "area_entered" and "body_entered" come from the host, which does the physics engine's part.</summary>
    public class Area : Spatial { }

    public class RigidBody : Spatial
    {
        public bool Sleeping { get; set; }
        public Vector3 AppliedForce { get; set; }
        public Vector3 AppliedTorque { get; set; }
        public void AddCentralForce(Vector3 force) => AppliedForce += force;
        public void AddTorque(Vector3 torque) => AppliedTorque += torque;
    }
}
