/*
 * Once Activate is called, moves and turns the object into the pose of disabledPos, closing a
 * fixed fraction of the remaining gap each frame.
 */
using System;
using UnityEngine;

[Serializable]
public class ChestDisabled : MonoBehaviour
{
	public Transform disabledPos;
	public float lerpSpeed;

	public eSoundFX moveSound;

	private bool activated;

	private bool moving;

	public ChestDisabled()
	{
		this.lerpSpeed = 2f;
		this.moveSound = eSoundFX.none;
	}

	public virtual void Activate()
	{
		this.activated = true;
		this.moving = true;
		if (this.moveSound != eSoundFX.none)
		{
			SoundManager.Play(this.moveSound, this.gameObject);
		}
	}

	public virtual void Update()
	{
		if (this.moving && this.disabledPos != null)
		{
			this.transform.rotation = Quaternion.Slerp(this.transform.rotation, this.disabledPos.rotation, Time.deltaTime * this.lerpSpeed);
			this.transform.position = Vector3.Lerp(this.transform.position, this.disabledPos.position, Time.deltaTime * this.lerpSpeed);
			// Stops when the forward vectors have a dot product of at least 0.99 and the positions
			// are within 0.01 units. At lerpSpeed 2 and 60 frames per second, each frame closes
			// about 3% of the gap.
			if (!(Vector3.Dot(this.transform.forward, this.disabledPos.forward) < 0.99f))
			{
				if ((this.transform.position - this.disabledPos.position).magnitude < 0.01f)
				{
					this.moving = false;
				}
			}
		}
	}
}
