/*
 * Stores a float with its bit pattern XOR-ed by a salt and kept as four bytes, so the plain value
 * is never held in a field. Implicit conversions encode and decode it, and ++/-- re-encode the
 * result under a fresh random salt.
 */
using System;
using System.Runtime.InteropServices;
using UnityEngine;


[Serializable]
public struct SecuredFloat
{
    /// <summary>
    /// All fields overlap at offset 0, so one float can be read as its int bits or as its four
    /// separate bytes.
    /// </summary>
    [StructLayout(LayoutKind.Explicit)]
    private struct BIFUnion
    {
        [FieldOffset(0)]
        public int i;

        [FieldOffset(0)]
        public float f;

        [FieldOffset(0)]
        public Byte b1;

        [FieldOffset(1)]
        public Byte b2;

        [FieldOffset(2)]
        public Byte b3;

        [FieldOffset(3)]
        public Byte b4;
    }

    [SerializeField]
    private Byte[] myValue;
    [SerializeField]
    private int salt;

    private SecuredFloat(float value)
    {
        // Values made through the implicit conversion all share this fixed salt; only the setter
        // picks a random one.
        salt = 555555;

        BIFUnion tmp = new BIFUnion();

        tmp.f = value;
        tmp.i = tmp.i ^ salt;
        // b1 to b4 are the bytes at offsets 0 to 3, and the getter puts them back in the same
        // order before undoing the XOR.
        myValue = new Byte[] { tmp.b1, tmp.b2, tmp.b3, tmp.b4 };
    }

    private float Value
    {
        get
        {
            BIFUnion tmp = new BIFUnion();

            tmp.b1 = myValue[0];
            tmp.b2 = myValue[1];
            tmp.b3 = myValue[2];
            tmp.b4 = myValue[3];

            tmp.i = tmp.i ^ salt;

            return tmp.f;
        }
        set
        {
            // The salt is replaced on every write, and Random.Range on ints never returns
            // Int32.MaxValue.
            salt = UnityEngine.Random.Range(Int32.MinValue, Int32.MaxValue);
            myValue = Encrypt(value);
        }
    }

    private Byte[] Encrypt(float value)
    {
        BIFUnion tmp = new BIFUnion();

        tmp.f = value;
        tmp.i = tmp.i ^ salt;

        return new Byte[] { tmp.b1, tmp.b2, tmp.b3, tmp.b4 };
    }

    public static implicit operator SecuredFloat(float value)
    {
        return new SecuredFloat(value);
    }

    public static implicit operator float(SecuredFloat value)
    {
        return (value.Value);
    }

    public static SecuredFloat operator ++(SecuredFloat input)
    {
        // input is a copy of the caller's value, and the updated copy is returned to be assigned
        // back.
        input.Value += 1;
        return input;
    }

    public static SecuredFloat operator --(SecuredFloat input)
    {
        input.Value -= 1;
        return input;
    }

}
