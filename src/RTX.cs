/*
 * Renders models into pooled render textures with one shared camera. Awake creates ClearRT and a
 * pool of four textures. Render hands a pooled texture to a model the first time it is seen, or
 * when its slot holds ClearRT or null. It then parents the camera rig to the model, renders once,
 * and detaches the rig. Free returns a model's texture to the pool and puts ClearRT in its slot,
 * but the entry and its cached renderers stay in texs.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;

public class RTX : Singleton<RTX> {

	public struct RTXData
	{
		public RenderTexture rt;
		public Renderer[] renderers;
	}
	/// <summary>
	/// Element -> Transform (model)
	/// </summary>
	public Dictionary<Transform, RTXData> texs = new Dictionary<Transform, RTXData>();

	public RenderTexture ClearRT
	{
		get;
		set;
	}

	[SerializeField] private Camera camera;
	[SerializeField] private Transform myTransform;

	public int w = 313;
	public int h = 340;
	public Vector3 modelOffset = Vector3.zero;

	private int poolSize = 4;

	public Queue<RenderTexture> rtPool = new Queue<RenderTexture>();

	public void Awake()
	{
		ClearRT = new RenderTexture(w, h, 0);
		ClearRT.name = "ClearRT";

		for(int i = 0; i < poolSize; i++){
			RenderTexture tmp = new RenderTexture(w, h, 16);
			tmp.name = "pool" + i;
			rtPool.Enqueue(tmp);
		}
	}

	public void Free(Transform model)
	{
		if(texs.ContainsKey(model)){
			RenderTexture tmp = texs[model].rt;
			// Already freed or never textured: returning early keeps ClearRT and duplicate
			// textures out of the pool.
			if(tmp == null || tmp == ClearRT)
				return;

			// RTXData is a struct, so the entry is copied, changed and written back.
			RTXData data = texs[model];
			data.rt = ClearRT;
			texs[model] = data;

			rtPool.Enqueue(tmp);
		}
	}

	public RenderTexture Render(Transform model)
	{
		RenderTexture rt = null;
		Renderer[] renderers = null;

		if(texs.ContainsKey(model)){
			if(rtPool.Count > 0)
			{
				// A model that still owns a texture keeps it, and no pooled texture is taken.
				if(texs[model].rt == null || texs[model].rt == ClearRT)
				{
					RTXData data = texs[model];
					data.rt = rtPool.Dequeue();
					texs[model] = data;
				}
			}

			rt = texs[model].rt;
			renderers = texs[model].renderers;
		} else {
			// When all four pooled textures are in use, rt stays null; that null is stored in texs
			// and returned.
			if(rtPool.Count > 0)
				rt = rtPool.Dequeue();

			renderers = model.GetComponentsInChildren<Renderer>();
			texs.Add(model, new RTXData{rt = rt, renderers = renderers});
		}

		// With worldPositionStays false, the rig's localPosition is measured from the model, and
		// its world rotation is reset to identity.
		myTransform.SetParent (model, false);
		myTransform.localPosition = modelOffset;
		myTransform.rotation = Quaternion.identity;
		camera.targetTexture = rt;
		camera.Render ();
		myTransform.SetParent (null, false);

		return rt;
	}

	private void SetRenderersState(ref Renderer[] renderers, bool state)
	{
		for(int i = 0; i < renderers.Length; i++)
			renderers[i].enabled = state;
	}
}
