using UnityEngine;
using Soundwave;
using Staple;
using Staple.Effects;

namespace WandWars
{
}
