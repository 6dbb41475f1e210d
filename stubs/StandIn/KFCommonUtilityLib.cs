// Stand-in for the KFCommonUtilityLib mod: its magnifying scope, which makes a picture-in-picture camera.
using System.Runtime.CompilerServices;
using UnityEngine;

namespace KFCommonUtilityLib.KFAttached.Render
{
    public class MagnifyScope : MonoBehaviour
    {
        private Camera pipCamera;

        public Camera PipCamera => pipCamera;

        public void OnEnable() => CreateCamera();

        [MethodImpl(MethodImplOptions.NoInlining)]
        private void CreateCamera()
        {
            pipCamera = new GameObject().AddComponent<Camera>();
        }
    }
}
