/*
 * Cycles its object through a loop of points: its own starting position, then each configured
 * transform in order, tweening to the next one on every Move call.
 */
using UnityEngine;
using System.Collections.Generic;

namespace ScriptableLevels
{
    public class MovableSurface : MonoBehaviour
    {
        [SerializeField]
        private List<Transform> positions;

        private readonly List<Vector3> _pathNodes = new List<Vector3>();
        private int _currentIndexPosition;

        private void Start()
        {
            _pathNodes.Add(transform.position);
            foreach (var t in positions)
            {
                _pathNodes.Add(t.position);

            }
        }

        public void Move(float time)
        {
            // With two configured positions there are three nodes, so calls visit indices 1, 2, 0,
            // 1 and so on.
            _currentIndexPosition = (_currentIndexPosition + 1) % _pathNodes.Count;
            LeanTween.move(gameObject, _pathNodes[_currentIndexPosition], time);
        }
    }
}
