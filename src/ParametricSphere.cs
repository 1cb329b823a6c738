/*
 * Builds a UV sphere mesh from a radius and width and height subdivision counts, and rebuilds it
 * whenever an inspector value changes. Update compares the public underscore fields with cached
 * copies; on any difference it copies them over and calls ShowMesh. ShowMesh refills the vertex,
 * normal, UV and triangle lists and assigns them to the mesh and meshFilter. ExecuteInEditMode
 * makes this rebuild run in the editor as well.
 */
using UnityEngine;
using System;
/// <summary>
/// Parametric sphere.
/// </summary>
[Serializable]
[ExecuteInEditMode]
[AddComponentMenu("Primitives/Sphere")]
public class ParametricSphere : ParametricPrimitive
{
		/// <summary>
		/// The value as edited; radius below is the copy the mesh was last built from.
		/// </summary>
		public float _radius = 1.0f;
		protected float radius = 1.0f;

  
		protected void Update()
		{
				// Any one changed value triggers a full rebuild, while frames with no change do
				// nothing.
				if (subdivisionsHeight != _subdivisionsHeight
						|| subdivisionsWidth != _subdivisionsWidth
						|| align != _align
						|| invert != _invert
						|| invertNormal != _invertNormal
						|| radius != _radius)
				{
						subdivisionsHeight = _subdivisionsHeight;
						subdivisionsWidth = _subdivisionsWidth;
						align = _align;
						invert = _invert;
						invertNormal = _invertNormal;
						radius = _radius;
						ShowMesh();
				}
		}
  
		public override void Reset()
		{
				base.Reset();
				_radius = 1.0f;
		}
  
		public override void ShowMesh()
		{

				// Both counts are raised to at least 3, and a negative radius becomes 0. Only the
				// cached copies are clamped, not the underscore fields.
				if (subdivisionsWidth < 3)
				{
						subdivisionsWidth = 3;
				}

				if (subdivisionsHeight < 3)
				{
						subdivisionsHeight = 3;
				}

				if (radius < 0.0f)
				{
						radius = 0.0f;
				}
				
				// Lists and mesh are cleared so that a rebuild never appends to the previous
				// geometry.
				newVertices.Clear();
				newTriangles.Clear();
				newUV.Clear();
				newNormals.Clear();
  
				mesh.Clear();

				// For H=3 and W=4, the pitch step is 60 degrees and the yaw step is 90 degrees.
				float _deltaPitchAngle = 180.0f / subdivisionsHeight;
				float _deltaYawAngle = 360.0f / subdivisionsWidth;
	
				Vector3 _vertexCoords;
				// Rings run from the -90 pole up to +90, or downward when invert is set.
				float pitchAngle = invert ? 90.0f : -90.0f;
				float yawAngle = 0.0f;
	
				// Makes H+1 rings of W vertices each, at yaw 0, 90, 180 and 270 for W=4, plus a
				// seam vertex at yaw 0. That gives (H+1)(W+1) vertices, 20 for H=3 and W=4. Every
				// vertex of the first and last rings sits at a pole.
				for (int i = 0; i <= subdivisionsHeight; i++)
				{
						for (int j = 0; j < subdivisionsWidth; j++)
						{
								// none puts the poles on y, alignX on x and alignZ on z, by
								// permuting the same three terms.
								switch (align)
								{
										default:
										case eAlign.none:
												_vertexCoords.x = radius * Mathf.Cos(pitchAngle * Mathf.Deg2Rad) * Mathf.Cos(yawAngle * Mathf.Deg2Rad);
												_vertexCoords.y = radius * Mathf.Sin(pitchAngle * Mathf.Deg2Rad);
												_vertexCoords.z = radius * Mathf.Cos(pitchAngle * Mathf.Deg2Rad) * Mathf.Sin(yawAngle * Mathf.Deg2Rad);
												break;  
										case eAlign.alignX:
												_vertexCoords.z = radius * Mathf.Cos(pitchAngle * Mathf.Deg2Rad) * Mathf.Cos(yawAngle * Mathf.Deg2Rad);
												_vertexCoords.x = radius * Mathf.Sin(pitchAngle * Mathf.Deg2Rad);
											_vertexCoords.y = radius * Mathf.Cos(pitchAngle * Mathf.Deg2Rad) * Mathf.Sin(yawAngle * Mathf.Deg2Rad);
												break;
              		  
										case eAlign.alignZ:
												_vertexCoords.y = radius * Mathf.Cos(pitchAngle * Mathf.Deg2Rad) * Mathf.Cos(yawAngle * Mathf.Deg2Rad);
												_vertexCoords.z = radius * Mathf.Sin(pitchAngle * Mathf.Deg2Rad);
												_vertexCoords.x = radius * Mathf.Cos(pitchAngle * Mathf.Deg2Rad) * Mathf.Sin(yawAngle * Mathf.Deg2Rad);
												break;
								}	  
	  
								newVertices.Add(_vertexCoords);
		  
								// The sphere is centred on the origin, so the normal is the
								// direction of the position, negated when invertNormal is set.
								normal = Vector3.Normalize(_vertexCoords);
								normal *= invertNormal ? -1 : 1;
		  
								newNormals.Add(normal);
	                  
								yawAngle += _deltaYawAngle;
						}
	  
						// The seam vertex repeats yaw 0 so that it can take u = 1 while the first
						// vertex of the ring takes u = 0.
						yawAngle = 0.0f;
	  
						switch (align)
						{
								default:
								case eAlign.none:
										_vertexCoords.x = radius * Mathf.Cos(pitchAngle * Mathf.Deg2Rad) * Mathf.Cos(yawAngle * Mathf.Deg2Rad);
										_vertexCoords.y = radius * Mathf.Sin(pitchAngle * Mathf.Deg2Rad);
										_vertexCoords.z = radius * Mathf.Cos(pitchAngle * Mathf.Deg2Rad) * Mathf.Sin(yawAngle * Mathf.Deg2Rad);
										break;
								case eAlign.alignX:
										_vertexCoords.z = radius * Mathf.Cos(pitchAngle * Mathf.Deg2Rad) * Mathf.Cos(yawAngle * Mathf.Deg2Rad);
										_vertexCoords.x = radius * Mathf.Sin(pitchAngle * Mathf.Deg2Rad);
										_vertexCoords.y = radius * Mathf.Cos(pitchAngle * Mathf.Deg2Rad) * Mathf.Sin(yawAngle * Mathf.Deg2Rad);
										break;
          	  
								case eAlign.alignZ:
										_vertexCoords.y = radius * Mathf.Cos(pitchAngle * Mathf.Deg2Rad) * Mathf.Cos(yawAngle * Mathf.Deg2Rad);
										_vertexCoords.z = radius * Mathf.Sin(pitchAngle * Mathf.Deg2Rad);
										_vertexCoords.x = radius * Mathf.Cos(pitchAngle * Mathf.Deg2Rad) * Mathf.Sin(yawAngle * Mathf.Deg2Rad);
										break;
						}
	  
						newVertices.Add(_vertexCoords);
	  
						normal = Vector3.Normalize(_vertexCoords);
						normal *= invertNormal ? -1 : 1;
						newNormals.Add(normal);
	  
						pitchAngle += invert ? -_deltaPitchAngle : _deltaPitchAngle;
				}
	  
				
				//UV-Mapping
				Vector2 textureCoord;
				// One UV per vertex in the same order, with u = j/W and v = i/H; W=4 gives u
				// values 0, .25, .5, .75 and 1.
				for (int i = 0; i <= subdivisionsHeight; i++)
				{
						for (int j = 0; j <= subdivisionsWidth; j++)
						{
								textureCoord.x = ((float)j / (float)subdivisionsWidth);
								textureCoord.y = (float)i / (float)subdivisionsHeight;		
								newUV.Add (textureCoord);
						}
				}
				
	      
				int topVertex;
				int bottomVertex;
				int currVertexRing;
				int nextVertexRing;
				int nextVertex;
	
				for (int i = 0; i < subdivisionsHeight; i++)
				{						
						for (int j = 0; j < subdivisionsWidth; j++)
						{	          	
								// Ring i starts at index i(W+1). Since j < W, nextVertex is just
								// j+1 and reaches the seam vertex rather than wrapping round.
								currVertexRing = i * (subdivisionsWidth + 1);
								nextVertexRing = (i + 1) * (subdivisionsWidth + 1);
								nextVertex = (j + 1) % (subdivisionsWidth + 1);
								topVertex = currVertexRing + j;
		  
								// Each quad becomes two triangles. The first is skipped on the
								// last band and the second on the first band, because there two of
								// their corners share a pole point. This yields W(2H-2) triangles,
								// 16 for H=3 and W=4.
								if(i != subdivisionsHeight - 1)
								{
										bottomVertex = nextVertexRing + j;
										newTriangles.Add(topVertex);
										// Winding is swapped when exactly one of invert and
										// invertNormal is set, which keeps the front faces on the
										// side the normals point to.
										newTriangles.Add(!invert && !invertNormal || invert && invertNormal ? bottomVertex : nextVertexRing + nextVertex);
										newTriangles.Add(!invert && !invertNormal || invert && invertNormal ? nextVertexRing + nextVertex : bottomVertex);
								}

								if (i != 0 )
								{
										bottomVertex = nextVertexRing + nextVertex;
										// nextVertex is reused here as an absolute index; it is
										// recomputed at the top of the next iteration.
										nextVertex = currVertexRing + nextVertex;
					  
										newTriangles.Add(topVertex);
										newTriangles.Add(!invert && !invertNormal || invert && invertNormal ? bottomVertex : nextVertex);
										newTriangles.Add(!invert && !invertNormal || invert && invertNormal ? nextVertex : bottomVertex);
								}
						}
				}
	
				// Vertices are assigned before triangles because Unity checks triangle indices
				// against the current vertex count; uv and normals have the same (H+1)(W+1)
				// length.
				mesh.vertices = newVertices.ToArray();
				mesh.triangles = newTriangles.ToArray();
				mesh.uv = newUV.ToArray();
				mesh.normals = newNormals.ToArray();
				meshFilter.mesh = mesh;
		}
  
		protected override string getName()
		{
				return "ParametricSphere";
		}
}
