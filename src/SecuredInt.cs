/*
 * Stores an int XOR-ed with a salt so that the plain number is not kept in a field. Conversion
 * from int picks a salt between 1000 and 3999, and ++/-- decode, adjust and re-encode the value
 * under a new salt.
 */
using System;
using UnityEngine;


[Serializable]
public struct SecuredInt
{
    /// <summary>
    /// One shared System.Random is used, and the lock below serializes access to it.
    /// </summary>
    private static System.Random random = new System.Random();

    private static object syncObj = new object();

    public int myValue;
    public int salt;

    private SecuredInt(int value)
    {
        salt = GenerateRandomNumber();
        // For example, value 5 with salt 1000 stores 1005, and reading back gives 1005 ^ 1000 = 5.
        myValue = value ^ salt;
    }

    private static int GenerateRandomNumber()
    {
        lock (syncObj)
        {
            return random.Next(1000, 4000);
        }
    }

    private int Value
    {
        get
        {
            // A default struct has both fields at zero, so it reads back as 0.
            return (myValue ^ salt); 
        }
        set
        {
				salt = UnityEngine.Random.Range(Int32.MinValue, Int32.MaxValue);
            myValue = value ^ salt;
        }
    }

    public static implicit operator SecuredInt(int value)
    {
        SecuredInt obj = new SecuredInt(value);

        return obj;
    }

    public static implicit operator int(SecuredInt value)
    {        
        return (value.Value);
    }

    public static SecuredInt operator ++(SecuredInt input)
    {
        // This works on the copy passed in, which must be assigned back by the caller (x++ does
        // this).
        input.Value += 1;
        return input;
    }

    public static SecuredInt operator --(SecuredInt input)
    {
        input.Value -= 1;
        return input;
    }

}
