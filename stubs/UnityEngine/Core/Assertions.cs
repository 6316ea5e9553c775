// Stand-in for Unity's UnityEngine.Assertions (engine not available here): checks that throw AssertionException.
using System;
using System.Collections.Generic;

namespace UnityEngine.Assertions
{
    public class AssertionException : Exception
    {
        readonly string m_UserMessage;
        public AssertionException(string message, string userMessage) : base(message) { m_UserMessage = userMessage; }
        public override string Message { get { return m_UserMessage == null ? base.Message : base.Message + "\n" + m_UserMessage; } }
    }

    /// <summary>
    /// Unity compiles these calls out when UNITY_ASSERTIONS is not defined, but this stub always
    /// evaluates them.
    /// </summary>
    public static class Assert
    {
        static void Fail(string message, string userMessage) { throw new AssertionException(message, userMessage); }

        public static void IsTrue(bool condition) { IsTrue(condition, null); }
        public static void IsTrue(bool condition, string message) { if (!condition) Fail("Value was False", message); }
        public static void IsFalse(bool condition) { IsFalse(condition, null); }
        public static void IsFalse(bool condition, string message) { if (condition) Fail("Value was True", message); }

        public static void AreEqual<T>(T expected, T actual) { AreEqual(expected, actual, null); }
        public static void AreEqual<T>(T expected, T actual, string message)
        {
            if (!Same(expected, actual)) Fail("Values are not equal.\nExpected: " + expected + " == " + actual, message);
        }

        public static void AreNotEqual<T>(T expected, T actual) { AreNotEqual(expected, actual, null); }
        public static void AreNotEqual<T>(T expected, T actual, string message)
        {
            if (Same(expected, actual)) Fail("Values are equal.\nExpected: " + expected + " != " + actual, message);
        }

        public static void IsNull<T>(T value) where T : class { IsNull(value, null); }
        public static void IsNull<T>(T value, string message) where T : class
        {
            if (!IsNullValue(value)) Fail("Value was not Null", message);
        }

        public static void IsNotNull<T>(T value) where T : class { IsNotNull(value, null); }
        public static void IsNotNull<T>(T value, string message) where T : class
        {
            if (IsNullValue(value)) Fail("Value was Null", message);
        }

        static bool IsNullValue(object value) { return value is Object o ? o == null : value == null; }

        static bool Same<T>(T a, T b)
        {
            if (a is Object || b is Object) return (a as Object) == (b as Object);
            return EqualityComparer<T>.Default.Equals(a, b);
        }
    }
}
