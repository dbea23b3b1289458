/*
 * Returns smooth Perlin noise that drifts at speed per second from a random start, scaled from
 * 0..1 to about -1..1.
 */
using UnityEngine;

class Noise {

	Vector2 seed;
	float speed;

	public Noise(float speed) {
		seed = new Vector2(Random.value, Random.value);
		this.speed = speed;
	}

	public float  Update () {
		seed += Vector2.one * speed * Time.deltaTime;
		return Mathf.PerlinNoise(seed.x, seed.y) * 2 - 1;
	}

}
