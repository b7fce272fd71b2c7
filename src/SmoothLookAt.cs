/*
 * Every LateUpdate, while target is set, turns this object toward it, either easing in or
 * snapping.
 */
using UnityEngine;

public class SmoothLookAt : MonoBehaviour {
	public Transform target;
	private Transform _myTransform;
	public float damping = 6.0f;
	public bool smooth = true;
	public float minDistance = 10.0f;
	float alpha = 1.0f;

	void Awake () {
		 _myTransform = transform;
	}
	
	void LateUpdate (){
		if (target) {
			if (smooth){
				// Look at and dampen the rotation
				Quaternion rotation = Quaternion.LookRotation(target.position - _myTransform.position);
				// Each frame covers deltaTime * damping of the remaining turn. At 60 fps with
				// damping 6 that is 0.1.
				_myTransform.rotation = Quaternion.Slerp(_myTransform.rotation, rotation, Time.deltaTime * damping);
			}
			else {
				// Just lookat
				_myTransform.rotation = Quaternion.FromToRotation(-Vector3.forward,(target.position - _myTransform.position).normalized);
				
				// The snap mode points the back (-forward) at the target and eases alpha toward 0
				// inside minDistance, or toward 1 outside it.
				float d = Vector3.Distance(target.position,_myTransform.position);
				
				if(d < minDistance ){
					alpha = Mathf.Lerp(alpha,0,Time.deltaTime * 2);
				}else {
					alpha = Mathf.Lerp(alpha,1,Time.deltaTime * 2);
				}
			}
		}
	}
}
