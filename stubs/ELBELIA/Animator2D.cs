// Stand-in for the ELBELIA toolkit's Animator2D (an imported library): chained calls that set a
// sprite's state at once, or queue steps that run one after another over the frames. Each
// StartAnimation opens a sequence; the sequences of one Animator2D run side by side.
using System.Collections.Generic;
using UnityEngine;

namespace ELBELIA
{
	public class Animator2D : MonoBehaviour
	{
		private class Step
		{
			public float duration;
			public System.Action begin;
			public System.Action<float> apply;
			public System.Action end;
		}

		private class Sequence
		{
			public List<Step> steps = new List<Step>();
			public bool loop;
			public int index;
			public float elapsed;
			public bool begun;
		}

		private List<Sequence> _sequences = null;
		private Sequence _building = null;

		private List<Sequence> sequences
		{
			get
			{
				if (_sequences == null)
				{
					_sequences = new List<Sequence>();
				}
				return _sequences;
			}
		}

		private void Awake()
		{
			_sequences = null;
			_building = null;
		}

		public Animator2D Activate(bool value)
		{
			gameObject.SetActive(value);
			return this;
		}

		public Animator2D SetColor(Color color)
		{
			GetComponent<SpriteRenderer>().color = color;
			return this;
		}

		public Animator2D SetOpacity(float alpha)
		{
			SpriteRenderer spriteRenderer = GetComponent<SpriteRenderer>();
			Color color = spriteRenderer.color;
			color.a = alpha;
			spriteRenderer.color = color;
			return this;
		}

		public Animator2D SetScale(float scale)
		{
			transform.localScale = Vector3.one * scale;
			return this;
		}

		public Animator2D SetPosition(Vector2 position)
		{
			transform.position = new Vector3(position.x, position.y, transform.position.z);
			return this;
		}

		public Animator2D StopAllAnimations()
		{
			sequences.Clear();
			return this;
		}

		public bool IsAnimating()
		{
			return sequences.Count > 0;
		}

		public Animator2D StartAnimation(bool loop)
		{
			_building = new Sequence { loop = loop };
			sequences.Add(_building);
			return this;
		}

		public Animator2D Delay(float duration)
		{
			return Add(duration, null, null, null);
		}

		public Animator2D PerformAction(System.Action action, float delay = 0f)
		{
			return Add(delay, null, null, action);
		}

		public Animator2D Deactivate(float delay = 0f)
		{
			return Add(delay, null, null, () => gameObject.SetActive(false));
		}

		public Animator2D ScaleTo(float scale, float duration, Easing easing = Easing.linear)
		{
			float from = 0f;
			return Add(duration, () => from = transform.localScale.x,
				t => SetScale(Mathf.Lerp(from, scale, Ease(easing, t))), null);
		}

		public Animator2D FadeTo(float alpha, float duration)
		{
			float from = 0f;
			return Add(duration, () => from = GetComponent<SpriteRenderer>().color.a,
				t => SetOpacity(Mathf.Lerp(from, alpha, t)), null);
		}

		public Animator2D MoveTo(Vector2 position, float duration, Easing easing = Easing.linear)
		{
			Vector3 from = Vector3.zero;
			return Add(duration, () => from = transform.position,
				t => SetPosition(Vector3.Lerp(from, position, Ease(easing, t))), null);
		}

		public Animator2D MoveBy(Vector2 delta, float duration, Easing easing = Easing.linear)
		{
			Vector3 from = Vector3.zero;
			return Add(duration, () => from = transform.position,
				t => SetPosition(Vector3.Lerp(from, from + (Vector3)delta, Ease(easing, t))), null);
		}

		private static float Ease(Easing easing, float t)
		{
			switch (easing)
			{
				case Easing.easeIn:
					return t * t;
				case Easing.easeOut:
					return 1f - (1f - t) * (1f - t);
				default:
					return t;
			}
		}

		private Animator2D Add(float duration, System.Action begin, System.Action<float> apply, System.Action end)
		{
			_building.steps.Add(new Step { duration = duration, begin = begin, apply = apply, end = end });
			return this;
		}

		private void Update()
		{
			foreach (Sequence sequence in sequences.ToArray())
			{
				sequence.elapsed += Time.deltaTime;
				Run(sequence);
			}
		}

		// Runs the steps that the elapsed time reaches; an action may stop or start sequences.
		private void Run(Sequence sequence)
		{
			while (sequences.Contains(sequence) && gameObject.activeInHierarchy)
			{
				if (sequence.index >= sequence.steps.Count)
				{
					if (sequence.loop)
					{
						sequence.index = 0;
						continue;
					}
					sequences.Remove(sequence);
					return;
				}
				Step step = sequence.steps[sequence.index];
				if (!sequence.begun)
				{
					sequence.begun = true;
					if (step.begin != null)
					{
						step.begin();
					}
				}
				if (step.apply != null)
				{
					step.apply(step.duration > 0f ? sequence.elapsed / step.duration : 1f);
				}
				if (sequence.elapsed < step.duration)
				{
					return;
				}
				sequence.elapsed -= step.duration;
				sequence.index++;
				sequence.begun = false;
				if (step.end != null)
				{
					step.end();
				}
			}
		}
	}
}
