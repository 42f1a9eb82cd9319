/*
 * Paints chosen vertices of this object's mesh with set colours at start.
 */
using System;
using UnityEngine;

public class MeshVertexColorsOverride : MonoBehaviour
{
	[System.Serializable]
	public class VertexColorAtIndex
	{
		public Color vertColor;
		public int[] vertices;
	}
	
	public VertexColorAtIndex[] m_VertColors;
	
	// Use this for initialization
	void Start ()
	{
		Mesh mesh = GetComponent<MeshFilter>().mesh;
		
		Vector3[] vertices = mesh.vertices;
		Color[] colors = mesh.colors;
		// A mesh with fewer colours than vertices, for example none, gets a fresh array, so every
		// vertex not listed takes the default colour of zero in all channels.
		if (colors.Length < vertices.Length) {
			colors = new Color[vertices.Length];
		}
		
		foreach (var vertColororOverride in m_VertColors) {
			foreach (var vertIndex in vertColororOverride.vertices) {
				//this is actually a vertex
				if (vertIndex < vertices.Length) {
					colors[vertIndex] = vertColororOverride.vertColor;				
				}
			}
		}
				
		mesh.colors = colors;
	}
}
