/*
 * Jitters the main camera around a rest position while a shake timer runs. Other scripts reach it
 * through the static Instance. StartShake records the camera's current position as the rest point.
 * On every frame with no active shake, StopShake puts the camera back there at z -10.
 */
using UnityEngine;

public class CameraShake : MonoBehaviour
{
    private float _shakeIntensity;
    private float _shakeDuration;
    
    private Camera _viewCam;
    private Vector3 _cameraPosition;
    public static CameraShake Instance;
    
    private void Awake()
    {
        _viewCam = Camera.main;
        _cameraPosition = _viewCam.transform.localPosition;
        Instance = this;
    }
    
    private void Update()
    {
        if (_shakeDuration > 0)
        {
            // x and y each come from a separate random point in the unit sphere, so each offset
            // stays within plus or minus the intensity.
            _viewCam.transform.localPosition = new Vector3(_cameraPosition.x + Random.insideUnitSphere.x * _shakeIntensity, _cameraPosition.y + Random.insideUnitSphere.y * _shakeIntensity, -10);
            _shakeDuration -= Time.deltaTime;
        }
        
        if (_shakeDuration <= 0)
        {
            StopShake();
        }
    }

    public void StartShake(float intensity, float duration)
    {
        _cameraPosition = _viewCam.transform.localPosition;
        _shakeIntensity = intensity;
        _shakeDuration = duration;
    }

    public void StopShake()
    {
        _shakeDuration = 0f;
        _viewCam.transform.localPosition = new Vector3(_cameraPosition.x, _cameraPosition.y, -10);
    }
}
