using UnityEngine;
using Staple;
using Staple.Effects;

namespace WandWars
{
}
