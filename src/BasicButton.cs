/*
 * Wraps a tk2dButton so that a click is forwarded by SendMessage to a chosen object and method,
 * passing this BasicButton so the receiver can read its Data and Label. Create wires the
 * tk2dButton to call OnButtonClicked on the same object, then fills in the label, message and
 * recipient.
 */
using UnityEngine;

public class BasicButton : MonoBehaviour
{
	public GameObject ButtonLabelTextMesh;
	public GameObject MessageRecipient;
	public string MessageName;
	public string Data;
	
	void Start () {
		
	}
	void Update () {
		
	}
	
	string m_label;
	/// <summary>
	/// Setting the label writes it to the text mesh and commits it at once.
	/// </summary>
	public string Label {
		set {
			m_label = value;
			tk2dTextMesh tm = ButtonLabelTextMesh.GetComponent<tk2dTextMesh>();
			tm.text = m_label;
			tm.Commit();
		}
		get { 
			return m_label;
		}
	}
	
	public void OnButtonClicked() {
		// Without a recipient, the click is ignored.
		if ( MessageRecipient != null  ) MessageRecipient.SendMessage( MessageName, this );
	}
	
	public static BasicButton Create( string label, string data, GameObject messageRecipient, string messageName ) {
		GameObject basicButtonGO = ServiceLocator.ResourceCache.Create("BasicButton");
		basicButtonGO.GetComponent<tk2dButton>().messageName = "OnButtonClicked"; 
		basicButtonGO.GetComponent<tk2dButton>().targetObject = basicButtonGO;
		
		BasicButton basicButtonComponent = basicButtonGO.GetComponent<BasicButton>();
		basicButtonComponent.Label = label;
		basicButtonComponent.MessageName = messageName;
		basicButtonComponent.MessageRecipient = messageRecipient;
		basicButtonComponent.Data = data;
		return basicButtonGO.GetComponent<BasicButton>();
	}
}
