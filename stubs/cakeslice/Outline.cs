// Stand-in for the Outline Effect asset (cakeslice): the Outline component only exists to be found and removed; nothing is drawn.
using UnityEngine;

namespace cakeslice
{
    public class Outline : MonoBehaviour { }
}
