/*
 * Implements a float vector of any length, backed by a private array. It provides indexing, dot
 * product, length, in-place normalization, element-wise min and max, and arithmetic operators that
 * each return a new vector. Constructors that take an array or another vector clone its storage,
 * so later changes to the source do not reach the new vector.
 */
using System;

using UnityEngine;

namespace NumericalRecipes
{
  public class VectorN : IEquatable<VectorN>
  {
    public VectorN(int n)
    {
      _data = new float[n];
    }

    public VectorN(float[] data)
    {
      _data = (float[])data.Clone();
    }

    public VectorN(VectorN p)
    {
      _data = (float[])p._data.Clone();
    }

    public int Dim
    {
      get { return _data.Length; }
    }

    public float this[int i]
    {
      get { return _data[i]; }
      set { _data[i] = value; }
    }

    /// <summary>
    /// Passes the private array to the array constructor, which clones it, so the copy shares no
    /// storage with this vector.
    /// </summary>
    public VectorN Clone()
    {
      return new VectorN(_data);
    }

    /// <summary>
    /// Loops over this vector's Dim, so v must be at least as long or indexing throws; any extra
    /// elements of v are ignored.
    /// </summary>
    public float Dot(VectorN v)
    {
      float result = 0.0f;
      for (int i = 0; i < Dim; i++)
        result += this[i] * v[i];
      return result;
    }

    public float Length()
    {
      return Mathf.Sqrt(LengthSquare());
    }

    public float LengthSquare()
    {
      float result = 0.0f;
      foreach (float x in _data)
        result += x * x;
      return result;
    }

    /// <summary>
    /// A zero vector turns every element into NaN.
    /// </summary>
    public void Normalize()
    {
      float f = Length();
      for (int i = 0; i < Dim; i++)
        this[i] /= f;
    }

    /// <summary>
    /// Needs Dim of at least 1, because the first element is read before the loop. A 3-vector 1, 2,
    /// 3 prints as [ 1, 2, 3 ].
    /// </summary>
    public override string ToString()
    {
      string str = "[ " + this[0];
      for (int i = 1; i < Dim; i++)
        str += ", " + this[i];
      return str + " ]";
    }

    /// <summary>
    /// The result length follows v1, and v2 must have at least v1.Dim elements; the binary
    /// operators below follow the same rule.
    /// </summary>
    public static VectorN Max(VectorN v1, VectorN v2)
    {
      VectorN result = new VectorN(v1.Dim);
      for (int i = 0; i < v1.Dim; i++)
        result[i] = Math.Max(v1[i], v2[i]);
      return result;
    }

    public static VectorN Min(VectorN v1, VectorN v2)
    {
      VectorN result = new VectorN(v1.Dim);
      for (int i = 0; i < v1.Dim; i++)
        result[i] = Math.Min(v1[i], v2[i]);
      return result;
    }

    /// <summary>
    /// Compares element by element with exact float equality over this vector's Dim, returning
    /// false at the first mismatch.
    /// </summary>
    public bool Equals(VectorN v)
    {
      for (int i = 0; i < Dim; i++)
        if (this[i] != v[i])
          return false;
      return true;
    }

    public static VectorN operator +(VectorN v1, VectorN v2)
    {
      VectorN result = new VectorN(v1.Dim);
      for (int i = 0; i < v1.Dim; i++)
        result[i] = v1[i] + v2[i];
      return result;
    }

    public static VectorN operator -(VectorN v1, VectorN v2)
    {
      VectorN result = new VectorN(v1.Dim);
      for (int i = 0; i < v1.Dim; i++)
        result[i] = v1[i] - v2[i];
      return result;
    }

    public static VectorN operator *(VectorN v, float s)
    {
      VectorN result = new VectorN(v.Dim);
      for (int i = 0; i < v.Dim; i++)
        result[i] = v[i] * s;
      return result;
    }

    /// <summary>
    /// Both multiplication orders produce the same element-wise scaling, so s * v equals v * s.
    /// </summary>
    public static VectorN operator *(float s, VectorN v)
    {
      VectorN result = new VectorN(v.Dim);
      for (int i = 0; i < v.Dim; i++)
        result[i] = v[i] * s;
      return result;
    }

    /// <summary>
    /// Dividing by 0 yields infinity or NaN per element rather than an exception, as float division
    /// does.
    /// </summary>
    public static VectorN operator /(VectorN v, float s)
    {
      VectorN result = new VectorN(v.Dim);
      for (int i = 0; i < v.Dim; i++)
        result[i] = v[i] / s;
      return result;
    }

    float[] _data;
  }
}
