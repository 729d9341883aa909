using System;
using System.Collections.Generic;

namespace Jaltavan.Util
{
    /// <summary>
    /// A stack in which all elements may be accessed by index.
    /// 
    /// Similar to, but not compatible with, System.Collections.Stack.
    /// </summary>
    public class TransaprentStack<T>:ICollection<T>, ICloneable
    {
        /// <summary>
        /// With these defaults the first growth takes capacity from 32 to 32+2*32 = 96 slots.
        /// </summary>
        private static readonly int size=32;
        private static readonly double grow=2;
        
        private double growFactor;
        private T[] stack;
        private int pos=-1;
        private bool cautios=false;
    
        public TransaprentStack():
            this(size,grow){
        }

        public TransaprentStack(int capacity, double growFactor) {
            this.GrowFactor=growFactor;
            stack=new T[capacity];
        }

        public TransaprentStack(ICollection<T> collection, double growFactor) {
            this.GrowFactor=growFactor;
            // Capacity is Count plus GrowFactor*Count, so 10 items with factor 2 give 30 slots. An
            // empty collection gives a zero-length array and pos -1.
            stack=new T[(int)(collection.Count+growFactor*collection.Count)];
            collection.CopyTo(stack,0);
            pos=collection.Count-1;
        }

        /// <summary>
        /// Pushes an item on top of the stack. Allocates more memory if needed.
        /// </summary>
        public void Push(T item) {
            // A zero-length array would never grow, because 0+factor*0 is 0, so two slots are
            // allocated first.
            if(stack.Length==0) {
                stack=new T[2];
            }
            // pos is advanced before the check, so reaching Length means the array is full. For
            // example, length 32 with factor 0.5 becomes 48.
            if( ++pos == stack.Length) {
                T[] newStack=new T[Math.Max(stack.Length+1,(int)(stack.Length+growFactor*stack.Length))];
                stack.CopyTo(newStack,0);
                stack=newStack;
            }
            stack[pos]=item;
        }

        /// <summary>
        /// Reverses the operation <see cref="QPop"/>.
        /// </summary>
        /// <exception cref="InvalidOperationException"> Insufficient stack depth history.</exception>
        public void TryUndoQPop() {
            // The only check is that a slot exists above the top. That slot holds whatever QPop,
            // FakeClear or an earlier push left there.
            if(pos<stack.Length-1)
                ++pos;
            else
                throw new InvalidOperationException("Nothing to unPop. Make sure your last action was QPop().");
        }

        /// <summary>
        /// Like <see cref="Pop"/> but doesn't reset the popped element.
        /// </summary>
        /// <returns>Returns the top of the stack but does not erase it.</returns>
        /// <exception cref="StackOverflowException"> Thrown if ThrowExceptionOnEmpty is
        /// set and stack is empty.</exception>
        public T QPop() {
            // Post-decrement returns the top and then lowers pos. The element stays in the array,
            // which is what TryUndoQPop relies on.
            if(pos>=0)
                return stack[pos--];
            else {
                if(cautios)
                    throw new StackOverflowException("Stack empty. If you rather have default value returned, set ThrowExceptionOnEmpty to false");
                else
                    return default(T);
            }
        }
        
        /// <summary>
        /// Pops the top of the stack and erases it. If the stack is empty nothing is erased.
        /// </summary>
        /// <returns>Returns the top of the stack.</returns>
        /// <exception cref="StackOverflowException"> Thrown if ThrowExceptionOnEmpty is
        /// set and the stack is empty.</exception>
        public T Pop() {
            if(pos>=0) {
                T r=stack[pos];
                // Clearing the slot keeps the stack from holding a reference to the popped object.
                stack[pos--]=default(T);
                return r;
            }
            else {
                if(cautios)
                    throw new StackOverflowException("Stack empty. If you rather have default value returned, set ThrowExceptionOnEmpty to false");
                else
                    return default(T);
            }
        }

        /// <summary>
        /// Returns the top of the stack without removing it, or default(T) if the stack is empty.
        /// </summary>
        /// <exception cref="StackOverflowException"> Thrown if ThrowExceptionOnEmpty is
        /// set and the stack is empty.</exception>
        public T Peek(){
            if(pos>=0)
                return stack[pos];
            else {
                if(cautios)
                    throw new StackOverflowException("Stack empty. If you rather have default value returned, set ThrowExceptionOnEmpty to false");
                else
                    return default(T);
            }
        }

        /// <summary>
        /// Returns the element at the specified index. Equal to [offset].
        /// </summary>
        public T Peek(int offset){
            return this[offset];
        }

        /// <summary>
        /// Makes retrieving from an empty stack throw an exception.
        /// </summary>
        public bool ThrowExceptionOnEmpty{
            get {
                return cautios;
            }
            set {
                cautios=value;
            }
        }
        
        /// <summary>
        /// If a new stack is needed when exceeding the
        /// stack length the new stack length will be:
        /// 
        /// newArrLength=oldArrLenght+growFactor*oldArrLength
        /// </summary>
        public double GrowFactor {
            set {
                // A factor of zero or less would never enlarge the array in Push.
                if(value<=0)
                    throw new ArgumentOutOfRangeException("growFactor","growFactor can not be zero or negative");
                this.growFactor=value;
            }
            get {
                return this.growFactor;
            }
        }

        /// <summary>
        /// Makes the stack forget all elements.
        /// </summary>
        public void FakeClear(){
            // Only the index is reset. The old elements stay referenced in the array until they
            // are overwritten or Clear is called.
            pos=-1;
        }
        
        /// <summary>
        /// Makes the stack smaller if the stack has more capacity than elements.
        /// </summary>
        public void AdjustCapacity(){
            // ToArray returns exactly Count elements, so the capacity becomes pos+1. An empty
            // stack ends up with a zero-length array, which Push later replaces with two slots.
            if(stack.Length>pos+1)
                this.stack=this.ToArray();
        }

        /// <summary>
        /// Shoves all elements upside down. Removes excessive capacity before reversal.
        /// </summary>
        public void Reverse() {
            // Array.Reverse works on the whole array. Trimming first keeps the elements in slots
            // 0..pos instead of moving empty slots to the bottom.
            AdjustCapacity();
            Array.Reverse(this.stack);
        }
        
        /// <summary>
        /// Copies the elements in the stack to a new array.
        /// </summary>
        /// <returns>Array containing the elements in the stack.</returns>
        public T[] ToArray(){
            T[] temp=new T[pos+1];
            Array.Copy(stack,temp,pos+1);
            return temp;
        }
        #region ICollection Members
        public void Add(T item) {
            this.Push(item);
        }

        public void Clear() {
            T d=default(T);
            // Every slot is cleared, including those above the top left by QPop or FakeClear.
            for(int i=stack.Length;--i>=0;)
                stack[i]=d;
            pos=-1;
        }

        public bool Contains(T item) {
            EqualityComparer<T> comparer=EqualityComparer<T>.Default;
            for(int i=0;i<=pos;++i) {
                if(comparer.Equals(stack[i],item))
                    return true;
            }
            return false;
        }

        public void CopyTo(T[] array, int arrayIndex) {
            Array.Copy(stack,0,array,arrayIndex,pos+1);
        }

        public int Count {
            get {
                return pos+1;
            }
        }

        public bool IsReadOnly {
            get {
                return false;
            }
        }
        
        public T this[int offset] {
            get {
                // Index 0 is the bottom. A negative offset is added to pos, so with 5 items (pos
                // 4) an offset of -1 reads index 3.
                int i=(offset>=0?offset:pos+offset);
                if(i>=0 && i<=pos)
                    return stack[i];
                else throw new StackOverflowException("You tried to access item "+i+"."+(i<0?"First item has index 0.":"the last item has index "+pos+"."));
            }
        }

        public bool Remove(T item) {
            throw new NotSupportedException("Removing arbitrary items is not supported by the stack.");
        }

        #endregion

        #region IEnumerable<T> Members

        public IEnumerator<T> GetEnumerator() {
            // Enumeration runs from bottom to top, the reverse of pop order.
            for(int i=0;i<=pos;++i)
                yield return stack[i];
        }

        #endregion

        #region IEnumerable Members

        System.Collections.IEnumerator System.Collections.IEnumerable.GetEnumerator() {
            return this.GetEnumerator();
        }
        #endregion
        #region ICloneable Members

        public object Clone() {
            // The array copy makes later pushes and pops independent of this stack, but the
            // elements themselves are shared. pos, GrowFactor and ThrowExceptionOnEmpty are copied
            // along.
            TransaprentStack<T> nt=(TransaprentStack<T>)this.MemberwiseClone();
            nt.stack=(T[])this.stack.Clone();
            return nt;
        }

        #endregion
    }
}
