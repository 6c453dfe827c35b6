/*
 * Makes a RectTransform pulse by scaling it between min and max factors of the scale it had at
 * Awake. OnEnable restarts at factor 1 and derives a speed from the range and time; each Update
 * steps the factor, clamps it at either bound and reverses direction.
 */
using UnityEngine;

// 简单用于呼吸效果的ui缩放脚本, 当然可以改底图, 不过实现的效果更多是让人暂时聚焦
// 这里是反弹光标的例子
[RequireComponent(typeof(RectTransform))]
public class SimpleUIScale : MonoBehaviour
{
    private RectTransform _myRect;
    /// <summary>
    /// Fetches the RectTransform once and caches it.
    /// </summary>
    private RectTransform myRect
    {
        get
        {
            if (_myRect == null)
            {
                _myRect = GetComponent<RectTransform>();
            }
            return _myRect;
        }
    }

    [Header("最大最小吸呼范围")]
    public float minScaleFactor = 0.9f;
    public float maxScaleFactor = 1.1f;
    [Header("单次呼气或吸气需要的时间")]
    public float timeBetweenMinMax = 1f;

    private float currentScaleFactor = 1f;
    private float currentScaleTime = 0;

    private float scaleSpeed = 1f; // scale变化的速度
    private Vector3 orignalScaleSize = Vector3.zero; // 1拥有的size
    private void Awake()
    {
        orignalScaleSize = myRect.localScale;
    }

    private void Update()
    {
        doScaleDefault();
    }

    

    // 一定时间到达最大或者最小， 但是方法不同
    private void doScalePingpong()
    {
        currentScaleTime += Time.deltaTime;
		// PingPong runs from 0 to timeBetweenMinMax and back, so dividing gives 0..1 for the Lerp.
		float currentValue = Mathf.PingPong(currentScaleTime, timeBetweenMinMax) / timeBetweenMinMax;
		myRect.localScale = Vector3.Lerp(orignalScaleSize * minScaleFactor, orignalScaleSize * maxScaleFactor, currentValue);
    }

    // 简单的弹性效果, 到达最大或者最小时放大放小都一定时间
    private void doScaleDefault()
    {
        currentScaleFactor += scaleSpeed * Time.deltaTime;
        if (currentScaleFactor > maxScaleFactor)
        {
            currentScaleFactor = maxScaleFactor;
            scaleSpeed = -scaleSpeed;
        }
        else if (currentScaleFactor < minScaleFactor)
        {
            currentScaleFactor = minScaleFactor;
            scaleSpeed = -scaleSpeed;
        }
        setScale(currentScaleFactor);
    }

	private void OnEnable()
	{
        currentScaleFactor = 1f;
        // With the defaults, (1.1 - 0.9) / 1 = 0.2 per second: 0.5 s from 1 up to 1.1, then 1 s
        // down to 0.9.
        scaleSpeed = (maxScaleFactor - minScaleFactor) / timeBetweenMinMax;
        currentScaleTime = 0;
        setScale(currentScaleFactor);
	}

	private void setScale(float scale)
    {
		myRect.localScale = orignalScaleSize * scale;
    }
    
}
