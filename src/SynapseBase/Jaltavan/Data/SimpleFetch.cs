/*
 * A parameterless delegate returning a value; its type parameter, named Type, hides System.Type.
 */
using System;

namespace Jaltavan.Data {
    public delegate Type SimpleFetch<Type>();
}
