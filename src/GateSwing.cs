using UnityEngine;

namespace GuildyMcWarface
{
    /// Swings the palisade gate's two leaves about their hinges to follow the Door's state.
    public class GateSwing : MonoBehaviour
    {
        public const float OpenAngle = 100f;

        private ZNetView _nview;
        private Transform _left, _right;
        private float _angle;

        private void Update()
        {
            Step(Time.deltaTime);
        }

        /// <summary>Moves the leaves toward the ZDO's state (1 one way, -1 the other, 0 shut);
        /// any swing is done within one second.</summary>
        public void Step(float seconds)
        {
            if (_nview == null)
                _nview = GetComponent<ZNetView>();
            if (_left == null || _right == null)
            {
                _left = transform.Find(Kit.ArtChild + "/model/LeafL");
                _right = transform.Find(Kit.ArtChild + "/model/LeafR");
            }
            int state = _nview != null && _nview.IsValid() ? _nview.GetZDO().GetInt(ZDOVars.s_state, 0) : 0;
            _angle = Mathf.MoveTowards(_angle, Mathf.Clamp(state, -1, 1) * OpenAngle, 2f * OpenAngle * seconds);
            if (_left != null)
                _left.localRotation = Quaternion.Euler(0f, _angle, 0f);
            if (_right != null)
                _right.localRotation = Quaternion.Euler(0f, -_angle, 0f);
        }
    }
}
