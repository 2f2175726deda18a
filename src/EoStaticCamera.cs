using UnityEngine;

public class EoStaticCamera : MonoBehaviour
{
    // Linux 16:9 
    // Android pad 16:9
    // 비율이 맞지 않을 경우, Min 방식으로 Scale을 맞춰 주면, 가로/세로 범위가 넓어진다.
    // 새로운 뷰 포트에 맞게, View영역을 넓히는 기능이 필요하다.
    [SerializeField]
    float AspectZoomCoefficient = 0.95f;

    // 640,960, 3:2가 기본 세팅
    private const float ExpectedWidth  = 640;
    private const float ExpectedHeight = 960;

    Vector3 startPosition;
    Vector3 lastPosition = Vector3.zero;

    public void setPivotPosition()
    {
        this.startPosition = this.transform.position;
    }

	void Start()
	{
		this.startPosition = this.transform.position;
	}

    void LateUpdate()
    {
        // Returns once the camera has not moved since the last correction. A screen size change
        // alone does not rerun it.
        if (lastPosition == transform.position)
            return;

        // 비율 보정. 먼저 현재 화면의 비율이 웹 기준 비율보다 높으면 화면 비율의 차이만큼 scale을 보정해서 보이는 사각 틀(Rect)을 확장 시킨다.
        var resolutionRatio = (float) Screen.height / (float) Screen.width;
        var expectedRatio	= ExpectedHeight / ExpectedWidth;
        var dScale			= 1.0f;

        if (resolutionRatio > expectedRatio)
        {
            // Example: 1080x2160 gives 2.0 against 1.5, so dScale = 1 + 0.333 × 0.95 ≈ 1.32. At z
            // = -10 the camera moves back about 3.2.
            dScale = resolutionRatio / expectedRatio - 1.0f;
            dScale = 1f + dScale * AspectZoomCoefficient;

            transform.position = new Vector3(transform.position.x, transform.position.y, startPosition.z - Mathf.Abs(startPosition.z - (startPosition.z * dScale)));
        }

        lastPosition = transform.position;
    }
}
