// The order matters: AddExtraBullets maps type + 1, wrapping, to the ammo slot (slot 0 is the pistol).
public enum BulletType
{
	Ball,
	Shuriken,
	Bomb,
	Bullet,
}
