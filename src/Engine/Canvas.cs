using System;
using System.Drawing;
using System.Collections;

namespace Cavemen.Engine
{
	/// <summary>
	/// Canvas is a layer of layers.
	/// </summary>
	public class Canvas : ILayer2D
	{
		private bool visible = true;
		private ArrayList layers = null;
		/// <summary>
		/// The array copy of layers is rebuilt lazily on Draw; every change to the list must null
		/// it out.
		/// </summary>
		private ILayer2D[] layersArrayCache = null;

		/// <summary>
		/// Access the layers.  The caller may change the list, so the cache is rebuilt on the next Draw.
		/// </summary>
		public ArrayList LayersRef
		{
			get
			{
				layersArrayCache = null;
				return layers;
			}
		}

		public bool Visible
		{
			get
			{
				return visible;
			}
			set
			{
				visible = value;
			}
		}

		/// <summary>
		/// Create a new, empty layer for storing other layers.
		/// </summary>
		public Canvas()
		{
			layers = new ArrayList();
		}

		public Canvas(int capacity)
		{
			layers = new ArrayList(capacity);
		}

		/// <summary>
		/// Add a layer to the end of the sequence.
		/// </summary>
		/// <param name="layer"></param>
		public void AddLayer(ILayer2D layer)
		{
			layers.Add(layer);
			layersArrayCache = null;
		}

		/// <summary>
		/// Add a layer to the beginning of the sequence.
		/// </summary>
		/// <param name="layer"></param>
		public void AddLayerToBack(ILayer2D layer)
		{
			layers.Insert(0, layer);
			layersArrayCache = null;
		}

		/// <summary>
		/// Removes the first occurence of the given layer from this layer.
		/// </summary>
		/// <param name="layer"></param>
		public void RemoveLayer(ILayer2D layer)
		{
			layers.Remove(layer);
			layersArrayCache = null;
		}
		
		/// <summary>
		/// Remove all layers from the layer.
		/// </summary>
		public void Clear()
		{
			layers.Clear();
			layersArrayCache = null;
		}

		/// <summary>
		/// Is this layer contained within this layer?
		/// </summary>
		/// <param name="layer"></param>
		/// <returns></returns>
		public bool ContainsLayer(ILayer2D layer)
		{
			return layers.Contains(layer);
		}

		/// <summary>
		/// Move the given layer to the end of the sequence to draw foremost.  Throws ArgumentException if layer is 
		/// not found.
		/// </summary>
		/// <param name="layer"></param>
		public void BringToFront(ILayer2D layer)
		{
            int layerIndex = layers.IndexOf(layer);
			if(layerIndex < 0)
			{
				throw new ArgumentException("Canvas.BringToFront(..): layer is not part of this Canvas.");
			}
			layers.RemoveAt(layerIndex);
			layers.Add(layer);
			layersArrayCache = null;
		}

		/// <summary>
		/// Move the given layer to the beginnng of the sequence to draw back-most.  Throws ArgumentException if layer is 
		/// not found.
		/// </summary>
		/// <param name="layer"></param>
		public void SendToBack(ILayer2D layer)
		{
			int layerIndex = layers.IndexOf(layer);
			if(layerIndex < 0)
			{
				throw new ArgumentException("Canvas.BringToFront(..): layer is not part of this Canvas.");
			}
			layers.RemoveAt(layerIndex);
			layers.Insert(0, layer);
			layersArrayCache = null;
		}

		/// <summary>
		/// Move the given layer forward one in the drawing order.  Throws ArgumentException if layer is not found.
		/// </summary>
		/// <param name="layer"></param>
		public void MoveForward(ILayer2D layer)
		{
			// find the layer
            int layerIndex = layers.IndexOf(layer);
			if(layerIndex < 0)
			{
				throw new ArgumentException("Canvas.MoveForward(..): layer is not part of this Canvas.");
			}
			// The front-most layer is left where it is.
			if(layerIndex < layers.Count - 1)
			{
				layers.RemoveAt(layerIndex);
				layers.Insert(layerIndex + 1, layer);
			}
			layersArrayCache = null;
		}

		/// <summary>
		/// Move the given layer back one in the drawing order.  Throws ArgumentException if layer is not found.
		/// </summary>
		/// <param name="layer"></param>
		public void MoveBack(ILayer2D layer)
		{
			int layerIndex = layers.IndexOf(layer);
			if(layerIndex < 0)
			{
				throw new ArgumentException("Canvas.MoveBack(..): layer is not part of this Canvas.");
			}
			// The back-most layer is left where it is.
			if(layerIndex > 0)
			{
				layers.RemoveAt(layerIndex);
				layers.Insert(layerIndex - 1, layer);
			}
			layersArrayCache = null;
		}

		/// <summary>
		/// Draw all layers in the canvas in drawing order ( back to front ).
		/// </summary>
		/// <param name="target"></param>
		/// <param name="source"></param>
		/// <param name="destination"></param>
		public void Draw(CGraphics target, Rectangle source, Rectangle destination)
		{
			// An empty canvas returns before building a cache.
			if(visible == false || layers.Count == 0)
			{
				return;
			}
			if(layersArrayCache == null)
			{
				CreateLayersArrayCache();
			}

			// Index 0 draws first, so later layers paint over earlier ones.
			for(int i=0; i<layersArrayCache.Length; i++)
			{
				layersArrayCache[i].Draw(target, source, destination);
			}
		}

		private void CreateLayersArrayCache()
		{
			layersArrayCache = new ILayer2D[layers.Count];
			for(int i=0; i<layers.Count; i++)
			{
				layersArrayCache[i] = (ILayer2D)layers[i];
			}
		}
	}
}
