// Stand-in for the DOTween library (DG.Tweening): imported by GameController, none of it used.
namespace DG.Tweening
{
}
