/*
 * Lazily created singleton returning fixed UI colours; each method builds a new Color per call, so
 * changing a returned value never affects later calls. Three-argument colours get Unity's default
 * alpha of 1.
 */
using UnityEngine;

public class StyleSheet {
	
	private static volatile StyleSheet instance;
	
	private StyleSheet () {}
	
	private static object syncRoot = new Object();
	
	public static StyleSheet Instance {
		get {
			// The lock makes concurrent first accesses create just one instance.
			lock (syncRoot) {
				if (instance == null) {
					instance = new StyleSheet ();
				}
			}			
			return instance;
		}
	}
	
	// Mostly for highlighted options on the gameplay
	public Color mainTextColor () {
		return new Color(0.9451f, 0.92941f, 0.87843f);
	}

	// Orange Score
	public Color HighlightedOrangeTextColor () {
		return new Color(1.0f, 0.584f, 0.0f);
	}
			
	// Main Grey 
	public Color DisabledDarkGreyColor() {
		return new Color(0.6f, 0.6f, 0.6f);	
	}

	// Display Score
	public Color EnabledSubGreenColor() {
		return new Color(0.7960784f, 0.972549f, 0.4588235f);		
	}

}
