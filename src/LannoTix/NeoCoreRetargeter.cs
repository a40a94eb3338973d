/*
 * Drives a humanoid Animator's bones each frame from the chains and rotations held in an IKRig.
 * Setup must run first: it caches the transform of each HumanBodyBones entry and its rest rotation
 * relative to the target root, turns the upper and lower limb rest rotations so each bone points
 * along one axis, and records the hip height. Update then places the hips and poses bones parent
 * before child. Arms and legs use a two-bone sphere-intersection solver. Spine, neck and fingers
 * aim each bone along a parabola toward a scaled effector. All writes go through SetBoneRotation,
 * which composes with the cached rest rotation, and debug lines queued in the editor are replayed
 * from OnDrawGizmos.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using Debug = UnityEngine.Debug;

namespace LannoTix
{
    public class NeoCoreRetargeter : MonoBehaviour
    {
        /// <summary>
        /// HumanTrait names contain spaces, such as "Left Upper Leg", so removing them yields the
        /// enum member name LeftUpperLeg.
        /// </summary>
        static HumanBodyBones ToHumanBodyBones(string humanBone)
        {
            return Enum.Parse<HumanBodyBones>(humanBone.Replace(" ", ""));
        }

        /// <summary>
        /// GetParentBone returns -1 for the root, so -1 is mapped to index 0 and the hips become
        /// their own parent in the table.
        /// </summary>
        static HumanBodyBones GetBone(int i)
        {
            return ToHumanBodyBones(HumanTrait.BoneName[i == -1 ? 0 : i]);
        }

        // autobuild parent relation table from unity builtin chains
        static readonly Lazy<Dictionary<HumanBodyBones, HumanBodyBones>> parent_lazy = new (() => Enumerable.Range(0, HumanTrait.BoneCount).ToDictionary(i => GetBone(i), i => GetBone(HumanTrait.GetParentBone(i))));
        /// <summary>
        /// The Lazy defers building the table until first use, which happens in Setup.
        /// </summary>
        static Dictionary<HumanBodyBones, HumanBodyBones> parent => parent_lazy.Value;

        // left bones -> right bones, right bones -> left bones, central bones -> themselves
        static readonly Dictionary<HumanBodyBones, HumanBodyBones> mirror = Enum.GetValues(typeof(HumanBodyBones))
            .OfType<HumanBodyBones>().SkipLast(1).ToDictionary(b => b, b =>
            {
                // LastBone was skipped, so each key is a real bone; left/right names swap, such as
                // LeftUpperArm to RightUpperArm.
                var s = b.ToString();
                if (s.StartsWith("Left"))
                    return Enum.Parse<HumanBodyBones>(s.Replace("Left", "Right"));

                if (s.StartsWith("Right"))
                    return Enum.Parse<HumanBodyBones>(s.Replace("Right", "Left"));

                // Bones without a side prefix, such as Spine or Head, mirror onto themselves.
                return b;
            });

        // bone chains for fingers
        static HumanBodyBones[][] finger_chains = new HumanBodyBones[][]
        {
            new [] { HumanBodyBones.LeftThumbProximal,  HumanBodyBones.LeftThumbIntermediate,  HumanBodyBones.LeftThumbDistal,  HumanBodyBones.LastBone },
            new [] { HumanBodyBones.RightThumbProximal, HumanBodyBones.RightThumbIntermediate, HumanBodyBones.RightThumbDistal, HumanBodyBones.LastBone },
            new [] { HumanBodyBones.LeftIndexProximal,  HumanBodyBones.LeftIndexIntermediate,  HumanBodyBones.LeftIndexDistal,  HumanBodyBones.LastBone },
            new [] { HumanBodyBones.RightIndexProximal, HumanBodyBones.RightIndexIntermediate, HumanBodyBones.RightIndexDistal, HumanBodyBones.LastBone },
            new [] { HumanBodyBones.LeftMiddleProximal, HumanBodyBones.LeftMiddleIntermediate, HumanBodyBones.LeftMiddleDistal, HumanBodyBones.LastBone },
            new [] { HumanBodyBones.RightMiddleProximal, HumanBodyBones.RightMiddleIntermediate, HumanBodyBones.RightMiddleDistal, HumanBodyBones.LastBone },
            new [] { HumanBodyBones.LeftRingProximal, HumanBodyBones.LeftRingIntermediate, HumanBodyBones.LeftRingDistal, HumanBodyBones.LastBone },
            new [] { HumanBodyBones.RightRingProximal, HumanBodyBones.RightRingIntermediate, HumanBodyBones.RightRingDistal, HumanBodyBones.LastBone },
            new [] { HumanBodyBones.LeftLittleProximal, HumanBodyBones.LeftLittleIntermediate, HumanBodyBones.LeftLittleDistal, HumanBodyBones.LastBone },
            new [] { HumanBodyBones.RightLittleProximal, HumanBodyBones.RightLittleIntermediate, HumanBodyBones.RightLittleDistal, HumanBodyBones.LastBone}
        };

        /// <summary>
        /// Scales every parabola sag; at 1 the sag equals the raw length difference computed in the
        /// solvers.
        /// </summary>
        static float parabolaHeight = 1f;

        /// <summary>
        /// Indexed by (int)HumanBodyBones; each entry is the bone's Setup-time world rotation with
        /// the target root's rotation removed, or identity when the avatar lacks that bone.
        /// </summary>
        Quaternion[] targetTPoseRotations;
        /// <summary>
        /// Same indexing as targetTPoseRotations; entries are null for bones the avatar does not
        /// map.
        /// </summary>
        Transform[] targetBones;

        public Animator target;
        /// <summary>
        /// Passed as the reach-origin blend for both arms: 0 measures reach from the upper arm's
        /// parent, 1 from the upper arm itself.
        /// </summary>
        public float shoulder_offset = 0;
        /// <summary>
        /// Hip height in target-local units, compared with rig.height to scale the root position.
        /// </summary>
        float targetHipHeight = 1f;

        /// <summary>
        /// Update and OnDrawGizmos do nothing until this is assigned.
        /// </summary>
        internal IKRig rig;

        /// <summary>
        /// Must run before Update poses anything, because it fills targetBones, which Update
        /// checks.
        /// </summary>
        internal void Setup(Animator target)
        {
            this.target = target;
            var humanBodyBones = Enum.GetValues(typeof(HumanBodyBones)).OfType<HumanBodyBones>().SkipLast(1);
            // Array length equals the number of real bones, so LastBone and any larger id fall
            // outside it.
            targetBones = humanBodyBones.Select(id => target.GetBoneTransform(id)).ToArray();
            // Removing the target root rotation lets SetBoneRotation reapply whatever root
            // rotation exists at pose time.
            targetTPoseRotations = targetBones.Select(bone => bone != null ? Quaternion.Inverse(this.target.transform.rotation) * bone.rotation : Quaternion.identity).ToArray();

            // snap the parent bone directions of hands and feet to their dominant axis
            foreach (var boneName in new[] { HumanBodyBones.LeftLowerArm, HumanBodyBones.LeftHand, HumanBodyBones.RightLowerArm, HumanBodyBones.RightHand, HumanBodyBones.LeftLowerLeg, HumanBodyBones.LeftFoot, HumanBodyBones.RightLowerLeg, HumanBodyBones.RightFoot })
            {
                // Parent-to-child vector in target-local space, such as upper arm to lower arm, so
                // the parent's own rest direction is measured.
                var dir = GetDirection(boneName, parent[boneName]);
                // Pre-rotates the parent's rest rotation by the turn from its measured direction
                // onto the snapped axis; direction (0.1,-0.98,0.05) becomes (0,-0.98,0), a small
                // correction.
                targetTPoseRotations[(int)parent[boneName]] = Quaternion.FromToRotation(dir, Snap(dir)) * targetTPoseRotations[(int)parent[boneName]];
            }

            // Read after the bones are cached, because the instance GetBone indexes targetBones.
            targetHipHeight = this.target.transform.InverseTransformPoint(GetBone(HumanBodyBones.Hips).position).y;

            // LastBone is included here and always prints False, since the instance GetBone
            // rejects ids beyond the array.
            var boneList = string.Join("\n", Enum.GetValues(typeof(HumanBodyBones)).Cast<HumanBodyBones>().Select(bone => $"{bone}: {GetBone(bone) != null}"));
            Debug.Log($"NeoCoreRetargeter: {name}\n{boneList}");
        }

        public bool drawSkeleton = false;
        List<Action> draws = new List<Action>();
        List<Action> drawsSubmitted = new List<Action>();

        /// <summary>
        /// With autotransform the rotation q is taken in target space and the root rotation is
        /// applied; without it q must already be a world rotation, as the two-bone solver produces.
        /// </summary>
        void SetBoneRotation(HumanBodyBones bone, Quaternion q, bool autotransform = true)
        {
            if (autotransform)
                targetBones[(int)bone].rotation = target.transform.rotation * q * targetTPoseRotations[(int)bone];
            else
                targetBones[(int)bone].rotation = q * targetTPoseRotations[(int)bone];

        }

        Transform GetBone(HumanBodyBones bone)
        {
            // Guards LastBone; a bone the avatar lacks still returns null from the array.
            if ((int)bone >= targetBones.Length)
                return null;

            return targetBones[(int)bone];
        }


        Vector3 GetDirection(HumanBodyBones to, HumanBodyBones from)
        {
            // InverseTransformVector removes the target's rotation and scale, so the result is
            // comparable with rig chain vectors.
            return target.transform.InverseTransformVector(GetBone(to).position - GetBone(from).position);
        }

        /// <summary>
        /// Point at fraction t on the straight start-to-end line, pushed sideways along
        /// outDirection by a bump of height at t=0.5 and zero at both ends.
        /// </summary>
        static Vector3 SampleParabola(Vector3 start, Vector3 end, float height, float t, Vector3 outDirection)
        {
            float parabolicT = t * 2 - 1;
            var travelDirection = end - start;
            var result = start + t * travelDirection;
            // At t=0.25, parabolicT is -0.5, so the offset is 0.75*height; outDirection is
            // normalized, so only its direction matters.
            result += (-parabolicT * parabolicT + 1) * height * outDirection.normalized;
            return result;
        }

        /// <summary>
        /// Ten red segments trace the parabola from t=0.1 to t=1, and a yellow chord joins the
        /// endpoints.
        /// </summary>
        void DrawParabola(Vector3 root, Vector3 end, float s, Vector3 pole)
        {
            var prev = root;
            for (var i = 1; i <= 10; i++)
            {
                var visual_p = SampleParabola(root, end, s, i / 10.0f, pole);
                DrawLine(prev, visual_p, Color.red, 3.0f);
                prev = visual_p;
            }

            DrawLine(root, end, Color.yellow, 3f);
        }

        /// <summary>
        /// Returns the circle where spheres around P0 and P1 meet: x is its centre's distance from
        /// P0 along P0→P1, and h is its radius.
        /// </summary>
        static (float h, float x) FindSphereIntersectionRadius(Vector3 P0, Vector3 P1, float R0, float R1)
        {
            var x = R0;
            var d = Vector3.Distance(P0, P1);
            // Spheres too far apart give h=0 with x=R0, so the caller places the joint R0 along
            // the line, which lays the limb out straight.
            if (d > Mathf.Abs(R0 + R1))
                return (0.0f, x);

            if (d == 0 && R0 == R1)
                return (0.0f, x);

            // For R0=3, R1=4 and d=5, x=(9-16+25)/10=1.8 and h=sqrt(9-3.24)=2.4, the classic 3-4-5
            // elbow.
            x = (R0 * R0 - R1 * R1 + d * d) / (2 * d);
            float y2 = R0 * R0 - x * x;
            // When one sphere lies inside the other, y2 is negative and is clamped so h becomes 0.
            var h = Mathf.Sqrt(Mathf.Max(0, y2));
            return (h, x);
        }


        // the third bone doesnt change orientation - only position
        static (Quaternion sol0, Quaternion sol1) Solve2Bones(Vector3 root, Vector3 effector, Vector3 pole, float upper_length, float lower_length)
        {
            // Upper bone length is the sphere around the root and lower length the sphere around
            // the effector, so the circle holds every valid elbow or knee.
            var (h, x) = FindSphereIntersectionRadius(root, effector, upper_length, lower_length);

            // h is zero for the out-of-reach and fully straight cases, and the joint is then put
            // upper_length along the root-effector line.
            if (h < Mathf.Epsilon)
            {
                x = upper_length;
            }
            var r = (effector - root).normalized;
            var c = root + r * x;
            // Keeps only the part of the pole offset perpendicular to the limb axis, so the joint
            // bends toward the pole side of the circle.
            var c1 = c + Vector3.ProjectOnPlane(pole - c, r).normalized * h;
            var d1 = (c1 - root).normalized;

            // The forward axis points along each bone; the up vector lies in the plane through
            // root, effector and pole, perpendicular to the bone, so the twist follows the bend
            // plane.
            var bone1_rot = Quaternion.LookRotation(d1, Vector3.Cross(-d1, Vector3.Cross((effector - root), (pole - root).normalized)));
            var bone2_rot = Quaternion.LookRotation(effector - c1, Vector3.Cross(-(effector - c1), Vector3.Cross((effector - root), (pole - root).normalized)));

            return (bone1_rot, bone2_rot);
        }

        /// <summary>
        /// Blends end_effector toward the midpoint between it and the mirrored limb's effector when
        /// the chain pole is short, meaning its bend direction is unclear.
        /// </summary>
        Vector3 AdjustRatio(Vector3 end_effector, Chain chain, Chain mirrorChain, HumanBodyBones root, HumanBodyBones middle, HumanBodyBones end)
        {
            // Clarity is 1 when the pole length is at least 0.1 and falls to 0.5 at 0.05 or below.
            var tPoseDirClarity = Mathf.Min(Mathf.Clamp(chain.pole.magnitude, 0.05f, 1.0f) / 0.1f, 1);

            var mirror_shoulder = GetBone(mirror[root]).position;
            var base_bone_len = Vector3.Distance(GetBone(mirror[root]).position, GetBone(mirror[middle]).position);
            var mid_bone_len = Vector3.Distance(GetBone(mirror[middle]).position, GetBone(mirror[end]).position);
            var full_arm = (base_bone_len + mid_bone_len);
            var mirror_ratio = mirrorChain.direction.magnitude / mirrorChain.len;
            // Mirrored effector: mirrored root plus the mirror chain direction, scaled by the
            // mirrored limb length times that chain's extension ratio.
            var mirror_pos = mirror_shoulder + mirrorChain.direction.normalized * (full_arm * mirror_ratio);

            var half = (end_effector + mirror_pos) / 2;

            // At clarity 0.5 the result is 0.75*end_effector + 0.25*mirror_pos; at clarity 1 it is
            // end_effector unchanged.
            return end_effector * tPoseDirClarity + half * (1 - tPoseDirClarity);
        }

        /// <summary>
        /// Poses a two-bone limb plus its end bone. Exceptions, such as a missing bone, are logged,
        /// and bones already written keep their new rotation.
        /// </summary>
        void SolveIKChain(Chain chain, Chain mirrorChain, HumanBodyBones root, HumanBodyBones middle, HumanBodyBones end, Quaternion rotation_offset, Quaternion end_rotation, float offset = 1.0f)
        {
            try
            {
                // Rig chain vectors are in target-local space; TransformVector applies the
                // target's rotation and scale, while len stays a source-space ratio denominator.
                Chain worldSpaceChain = new()
                {
                    direction = target.transform.TransformVector(chain.direction),
                    pole = target.transform.TransformVector(chain.pole),
                    len = chain.len
                };

                // offset 1 reaches from the root bone; 0 reaches from its parent, such as the
                // shoulder for arms.
                var reach_origin = GetBone(root).parent.position + (GetBone(root).position - GetBone(root).parent.position) * offset;
                var root_position = GetBone(root).position;

                var base_bone_len = Vector3.Distance(GetBone(root).position, GetBone(middle).position);
                var mid_bone_len = Vector3.Distance(GetBone(middle).position, GetBone(end).position);
                var full_arm = base_bone_len + mid_bone_len;
                // Source extension ratio: a chain direction of length 0.8 with len 1 puts the
                // effector at 80% of this avatar's limb length, fitting the pose to the target's
                // proportions.
                var directionMagnitude = chain.direction.magnitude / chain.len;
                var effector_pos = reach_origin + worldSpaceChain.direction.normalized * (full_arm * directionMagnitude);

                var pole_dir = worldSpaceChain.pole.normalized;
                // Used only for drawing: the sag is zero for a fully extended limb and grows as
                // the effector moves closer.
                var parabolaS = parabolaHeight * Mathf.Sqrt(Mathf.Abs(full_arm * full_arm - (effector_pos - root_position).sqrMagnitude));

                DrawParabola(root_position, effector_pos, parabolaS, worldSpaceChain.pole);

                // The pole becomes a point one unit from the limb midpoint, which is the form
                // Solve2Bones expects.
                var (base_bone_world_rot, mid_bone_world_rot) = Solve2Bones(root_position, effector_pos, (root_position + effector_pos) / 2 + pole_dir, base_bone_len, mid_bone_len);
                DrawLine(root_position, root_position + base_bone_world_rot * Vector3.forward * base_bone_len, Color.cyan, 3.0f);
                DrawLine(root_position + base_bone_world_rot * Vector3.forward * base_bone_len, root_position + base_bone_world_rot * Vector3.forward * base_bone_len + mid_bone_world_rot * Vector3.forward * mid_bone_len, Color.cyan, 3.0f);

                // The solver outputs world rotations, hence autotransform false; rotation_offset
                // is applied on the right, in the solved bone's local frame.
                SetBoneRotation(root, base_bone_world_rot * rotation_offset, false);
                SetBoneRotation(middle, mid_bone_world_rot * rotation_offset, false);
                // The end bone takes its rig rotation in target space, independent of the solved
                // limb.
                SetBoneRotation(end, end_rotation, true);
                DrawLine(GetBone(root).position, GetBone(middle).position, Color.green, 2.0f);
                DrawLine(GetBone(middle).position, GetBone(end).position, Color.green, 2.0f);
            }
            catch (Exception)
            {
                Debug.LogError($"\tNeoCoreRetargeter: SolveIKChain failed at bones: {root},{middle},{end}");
            }
        }

        /// <summary>
        /// Aims each finger bone along a parabola whose sag grows as the finger curls; a finger
        /// with any unmapped bone is left untouched.
        /// </summary>
        void SolveFingerIKChain(Chain chain, HumanBodyBones[] boneIds, Quaternion rotation_offset)
        {
            try
            {

            // The LastBone sentinel is exempt because it is resolved to a child transform below.
            if (boneIds.Any(id => id != HumanBodyBones.LastBone && GetBone(id) == null))
            {
                return;
            }

            // bone couldnt be null here

            var transforms = boneIds.Select((id, i) =>
            {
                // The sentinel stands for the first child of the distal bone, used as the
                // fingertip end point.
                if (id == HumanBodyBones.LastBone)
                {
                    var child = GetBone(boneIds[i - 1]);
                    // Without a child the null is dropped by OfType, leaving three transforms, so
                    // only proximal and intermediate are rotated.
                    if (child.childCount == 0)
                        return null;

                    return child.GetChild(0);
                }

                return GetBone(id);
            }).OfType<Transform>().ToArray();

            var root_position = transforms[0].position;
            // One length per adjacent pair, so there is always one fewer length than transforms.
            var lengths = transforms.Zip(transforms.Skip(1), (from, to) => Vector3.Distance(from.position, to.position)).ToArray();

            var effector_direction_len = lengths.Sum();
            var directionMagnitude = chain.direction.magnitude / chain.len;
            var directionNormal = chain.direction.normalized;
            // Scaled by the source extension ratio as in SolveIKChain; with a length of 5 and a
            // ratio of 0.6 the effector lies 3 away, giving sag sqrt(25-9)=4.
            var effector_pos = root_position + directionNormal * (effector_direction_len * directionMagnitude);

            // parabola
            var parabolaS = parabolaHeight * Mathf.Sqrt(Mathf.Abs(effector_direction_len * effector_direction_len - (effector_pos - root_position).sqrMagnitude));
            DrawParabola(transforms[0].position, transforms.Last().position, parabolaS, chain.pole);

            var prev = root_position;
            var traveled_dist = 0f;
            // Bone i points from the previous sample to the parabola point at the arc-length
            // fraction reached by the end of that bone, so the bones follow the curve.
            for (var i = 0; i < transforms.Length - 1; i++)
            {
                traveled_dist += lengths[i];
                var p = SampleParabola(root_position, effector_pos, parabolaS, traveled_dist / effector_direction_len, chain.pole);
                // The chain pole serves as up, keeping the finger's twist on the bend side.
                var rot = Quaternion.LookRotation((p - prev).normalized, chain.pole);
                SetBoneRotation(boneIds[i], rot * rotation_offset);
                prev = p;
            }
            for (var i = 0; i < transforms.Length - 1; i++)
            {
                DrawLine(transforms[i].position, transforms[i + 1].position, Color.green, 2.0f);
            }

            }
            catch (Exception)
            {
                var boneNameString = string.Join(",",boneIds.Select(b=> b.ToString()));
                Debug.LogError($"\tNeoCoreRetargeter: SolveFingerIKChain failed at bones: {boneNameString}");
            }
        }

        /// <summary>
        /// Like the finger solver, but the bones are given directly. Only the first Length-1 bones
        /// are rotated; the last one just supplies the final length.
        /// </summary>
        void SolveSpineIKChain(Chain chain, HumanBodyBones[] bones, Quaternion rotation_offset, bool twist = false)
        {
            try
            {
            var root_position = GetBone(bones[0]).position;
            var lengths = bones.Zip(bones.Skip(1), (from, to) => Vector3.Distance(GetBone(from).position, GetBone(to).position)).ToArray();

            var end_effector_len = lengths.Sum();
            var directionMagnitude = chain.direction.magnitude / chain.len;
            var directionNormal = chain.direction.normalized;
            var end_effector = root_position + directionNormal * (end_effector_len * directionMagnitude);

            var parabolaS = parabolaHeight * Mathf.Sqrt(Mathf.Abs(end_effector_len * end_effector_len - (end_effector - root_position).sqrMagnitude));
            DrawParabola(GetBone(bones[0]).position, GetBone(bones[bones.Length - 1]).position, parabolaS, chain.pole);

            // The twist path uses per-bone up vectors from the hip and shoulder lines instead of
            // one pole, so the spine can turn between pelvis and chest.
            if (twist)
            {
                // Both vectors point right-to-left in target-local space, matching the chain's
                // frame.
                var hip_dir = GetDirection(HumanBodyBones.LeftUpperLeg, HumanBodyBones.RightUpperLeg);
                var shoulder_dir = GetDirection(HumanBodyBones.LeftUpperArm, HumanBodyBones.RightUpperArm);
                var hip_pole = Vector3.Cross(directionNormal, hip_dir);
                var shoulder_pole = Vector3.Cross(directionNormal, shoulder_dir);
                // The first spine bone gets a 60/40 hip/shoulder blend and the next gets the
                // shoulder pole; two entries cover the at most two bones rotated from a three-bone
                // spine.
                hip_pole = hip_pole * 0.6f + shoulder_pole * 0.4f;
                var poles = new Vector3[]
                {
                    hip_pole,
                    shoulder_pole,
                };
                var prev = root_position;
                var traveled_dist = 0f;
                for (var i = 0; i < bones.Length - 1; i++)
                {
                    traveled_dist += lengths[i];

                    // the parabola should be drawn the same across all bones
                    var p = SampleParabola(root_position, end_effector, parabolaS, traveled_dist / end_effector_len, chain.pole);

                    // p_2 only feeds the red debug line; the bones follow p, so the bend shape is
                    // shared and only the twist differs per bone.
                    var p_2 = SampleParabola(root_position, end_effector, parabolaS, traveled_dist / end_effector_len, poles[i]);
                    DrawLine(prev, p, Color.green, 2.0f);
                    DrawLine(prev, p_2, Color.red, 2.0f);
                    var rot = Quaternion.LookRotation((p - prev).normalized, poles[i]);
                    SetBoneRotation(bones[i], rot * rotation_offset);
                    prev = p;
                }
            }
            else
            {
                // The untwisted path is used for the neck, with the chain pole as up for every
                // bone.
                var prev = root_position;
                var traveled_dist = 0f;
                for (int i = 0; i < bones.Length - 1; i++)
                {
                    traveled_dist += lengths[i];
                    var p = SampleParabola(root_position, end_effector, parabolaS, traveled_dist / end_effector_len, chain.pole);
                    DrawLine(prev, p, Color.green, 2.0f);
                    var rot = Quaternion.LookRotation((p - prev).normalized, chain.pole);
                    SetBoneRotation(bones[i], rot * rotation_offset);
                    prev = p;
                }
            }

            }catch(Exception)
            {
                var boneNameString = string.Join(",",bones.Select(b=>b.ToString()));
                Debug.LogError($"\tNeoCoreRetargeter: SolveSpineIKChain failed at bones: {boneNameString}");
            }
        }

        /// <summary>
        /// Order matters: each solver reads world positions of bones whose parents must already be
        /// posed, so the hips go first, then legs, spine, neck, clavicles, arms and fingers.
        /// </summary>
        internal void Update()
        {
            // Both guards make the component idle until rig is assigned and Setup has run.
            if (rig == null)
                return;

            if (targetBones == null)
                return;

            // ROOT
            var scalingFactor = targetHipHeight / rig.height;
            // With a target hip height of 0.9 and rig.height 1.8, the factor 0.5 halves the rig
            // root position before it is placed in the target's space.
            GetBone(HumanBodyBones.Hips).position = target.transform.TransformPoint(rig.root_pos * scalingFactor);
            SetBoneRotation(HumanBodyBones.Hips, rig.root_rot);

            // LEFT LEG
            SolveIKChain(rig.l_leg, rig.r_leg, HumanBodyBones.LeftUpperLeg, HumanBodyBones.LeftLowerLeg, HumanBodyBones.LeftFoot
            , Quaternion.Euler(-90, 0, 0)
            , rig.l_foot_rot);

            // RIGHT LEG
            SolveIKChain(rig.r_leg, rig.l_leg, HumanBodyBones.RightUpperLeg, HumanBodyBones.RightLowerLeg, HumanBodyBones.RightFoot, Quaternion.Euler(-90, 0, 0), rig.r_foot_rot);

            // SPINE AND NECK (upper chest is used only when the avatar has one)
            var spine_bones = GetBone(HumanBodyBones.UpperChest) != null ? new[] { HumanBodyBones.Spine, HumanBodyBones.Chest, HumanBodyBones.UpperChest } : new[] { HumanBodyBones.Spine, HumanBodyBones.Chest };
            // The spine's last listed bone is not rotated; it marks the end, and the neck chain
            // poses from the neck onward.
            SolveSpineIKChain(rig.spine, spine_bones,
                Quaternion.Euler(90, 0, 0) * Quaternion.Euler(0, 180, 0), true);
            SolveSpineIKChain(rig.neck, new[] { HumanBodyBones.Neck, HumanBodyBones.Head },
                Quaternion.Euler(90, 0, 0), false);

            // Euler(0,0,0) is identity, so each clavicle takes its rig rotation in target space.
            SetBoneRotation(HumanBodyBones.LeftShoulder, rig.l_clav_rot * Quaternion.Euler(0, 0, 0));
            SetBoneRotation(HumanBodyBones.RightShoulder, rig.r_clav_rot * Quaternion.Euler(0, 0, 0));



            // LEFT ARM
            SolveIKChain(rig.l_arm, rig.r_arm, HumanBodyBones.LeftUpperArm, HumanBodyBones.LeftLowerArm, HumanBodyBones.LeftHand,
                Quaternion.Euler(0, 90, 0) * Quaternion.Euler(90, 0, 0)
                , rig.l_hand_rot, shoulder_offset);

            // RIGHT ARM
            SolveIKChain(rig.r_arm, rig.l_arm, HumanBodyBones.RightUpperArm, HumanBodyBones.RightLowerArm, HumanBodyBones.RightHand,
                Quaternion.Euler(0, -90, 0) * Quaternion.Euler(90, 0, 0)
                , rig.r_hand_rot, shoulder_offset);

            // FINGERS: chains alternate left and right hand, thumbs first

            for (var i = 0; i < rig.fingers.Length; i++)
            {
                // Chains alternate left and right in the finger_chains order: even i is a left
                // finger, and i 0 and 1 are the thumbs.
                var chain = rig.fingers[i];
                var left_finger = i % 2 == 0;
                var thumb_finger = i / 2 == 0;
                var rot = left_finger ? rig.l_hand_rot : rig.r_hand_rot;
                // Index 3 (right index) gives forward -Vector3.forward; thumbs use Vector3.right
                // on both hands.
                var forward = thumb_finger ? Vector3.right : (left_finger ? Vector3.forward : -Vector3.forward);
                var pole = Vector3.Cross(chain.direction, rot * forward).normalized;
                // Index 3 yields Euler(0,-90,0), index 0 (left thumb) yields Euler(-30,50,0); the
                // side only flips the sign of the yaw.
                var rotation_offset = Quaternion.Euler(thumb_finger ? -30 : 0, (thumb_finger ? 50 : 90) * (left_finger ? 1 : -1), 0);
                // A zero len would divide by zero in the extension ratio, so that finger is
                // skipped.
                if (chain.len != 0)
                {
                    SolveFingerIKChain(chain.WithPole(pole), finger_chains[i],
                        rotation_offset);
                }
            }

            // Lines queued during this frame are handed to OnDrawGizmos as one batch.
            if (Application.isEditor)
            {
                SubmitDraw(draws);
            }
        }

        /// <summary>
        /// Does nothing unless drawSkeleton is set; a line drawn without a duration lasts one
        /// frame.
        /// </summary>
        void DrawLine(Vector3 from, Vector3 to, Color color, float thickness = 3.0f)
        {
            if (!drawSkeleton)
                return;

            // Outside the editor lines are drawn at once, since only the editor calls OnDrawGizmos
            // to replay the queue.
            if (!Application.isEditor)
            {
                Debug.DrawLine(from, to, color);
                return;
            }


            // The closure captures the values at queue time, so later bone moves do not change the
            // drawn line.
            draws.Add(() => Debug.DrawLine(from, to, color));
        }

        /// <summary>
        /// The parameter is the draws field passed from Update; it is copied before clearing so the
        /// next frame starts with an empty queue.
        /// </summary>
        void SubmitDraw(List<Action> draws)
        {
            drawsSubmitted = new(draws);
            draws.Clear();
        }

        internal void OnDrawGizmos()
        {
            if (rig == null)
                return;

            if (targetBones == null)
                return;

            // Each batch is replayed once and cleared; if Update runs twice before a gizmo pass,
            // only the newer batch remains.
            drawsSubmitted.ForEach(action => action());
            drawsSubmitted.Clear();
        }

        // snaps a direction to its dominant axis
        private static Vector3 Snap(Vector3 v)
        {
            //Get abs value of each axis
            var xAbs = Mathf.Abs(v.x);
            var yAbs = Mathf.Abs(v.y);
            var zAbs = Mathf.Abs(v.z);

            // Components tied for the largest absolute value are all kept, so (1,1,0) stays
            // (1,1,0).
            var max = Mathf.Max(xAbs, yAbs, zAbs);

            // The result is not normalized; FromToRotation in Setup needs only its direction, such
            // as (0.2,-0.9,0.1) becoming (0,-0.9,0).
            return new Vector3(xAbs == max ? v.x : 0, yAbs == max ? v.y : 0, zAbs == max ? v.z : 0);
        }

    }

}
