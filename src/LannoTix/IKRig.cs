/*
 * Holds the pose values decoded from one rig frame. ParseIKRig fills the rots, dirs, chains and
 * fingers arrays with 7, 4, 6 and 10 entries, and each named property is a fixed index into one of
 * them, so the parser's read order decides which bone each slot means.
 */
using UnityEngine;

namespace LannoTix {
  public class IKRig {
    public byte id;
    public UnityEngine.Vector3 root_pos;
    /// <summary>
    /// The parser fills this from an unsigned 16-bit value scaled into 0..2.
    /// </summary>
    public float height;
    public float hand_contact;
    // Rotations
    public UnityEngine.Quaternion[] rots;
    /// <summary>
    /// These accessors throw if rots is null or too short, as on an IKRig built directly rather
    /// than by the parser.
    /// </summary>
    public UnityEngine.Quaternion root_rot {
      get { return rots[0]; }
    }
    public UnityEngine.Quaternion l_hand_rot {
      get { return rots[1]; }
    }
    public UnityEngine.Quaternion r_hand_rot {
      get { return rots[2]; }
    }
    public UnityEngine.Quaternion l_foot_rot {
      get { return rots[3]; }
    }
    public UnityEngine.Quaternion r_foot_rot {
      get { return rots[4]; }
    }
    public UnityEngine.Quaternion l_clav_rot {
      get { return rots[5]; }
    }
    public UnityEngine.Quaternion r_clav_rot {
      get { return rots[6]; }
    }
    // Bone directions
    public UnityEngine.Vector3[] dirs;
    public UnityEngine.Vector3 l_hip_dir {
      get { return dirs[0]; }
    }
    public UnityEngine.Vector3 r_hip_dir {
      get { return dirs[1]; }
    }
    public UnityEngine.Vector3 l_shoulder_dir {
      get { return dirs[2]; }
    }
    public UnityEngine.Vector3 r_shoulder_dir {
      get { return dirs[3]; }
    }
    // Chains
    public Chain[] chains;
    /// <summary>
    /// Arm, leg, spine and neck chains carry a pole vector; the finger chains below are built
    /// without one and keep its default.
    /// </summary>
    public Chain l_arm {
      get { return chains[0]; }
    }
    public Chain r_arm {
      get { return chains[1]; }
    }
    public Chain l_leg {
      get { return chains[2]; }
    }
    public Chain r_leg {
      get { return chains[3]; }
    }
    public Chain spine {
      get { return chains[4]; }
    }
    public Chain neck {
      get { return chains[5]; }
    }
    // Fingers
    public Chain[] fingers;
    /// <summary>
    /// Left and right alternate, so even indices are left-hand fingers and odd indices are
    /// right-hand fingers.
    /// </summary>
    public Chain l_thumb {
      get { return fingers[0]; }
    }
    public Chain r_thumb {
      get { return fingers[1]; }
    }
    public Chain l_index {
      get { return fingers[2]; }
    }
    public Chain r_index {
      get { return fingers[3]; }
    }
    public Chain l_middle {
      get { return fingers[4]; }
    }
    public Chain r_middle {
      get { return fingers[5]; }
    }
    public Chain l_ring {
      get { return fingers[6]; }
    }
    public Chain r_ring {
      get { return fingers[7]; }
    }
    public Chain l_pinky {
      get { return fingers[8]; }
    }
    public Chain r_pinky {
      get { return fingers[9]; }
    }
  }
}
