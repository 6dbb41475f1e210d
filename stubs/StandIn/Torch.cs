// Stand-in for the Torch mod: its light renderer component.
using UnityEngine;

namespace Torch.Lights.ShadowCaching
{
    public class TorchLightRenderer : MonoBehaviour
    {
    }
}
