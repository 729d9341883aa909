/*
 * Models one particle of a particle swarm optimizer. It holds a row-vector position and velocity,
 * a fitness score set by the caller, and two pull weights. Update moves the particle toward a
 * local best and a global best, CompareTo orders particles by fitness, and GClone builds a new
 * particle carrying the same state.
 */
using System;

using Jaltavan.Core;
using Jaltavan.Maths;

namespace Jaltavan.Plugins.Optimization
{
    public class Particle : IComparable<Particle>, GClonable<Particle>
    {
    	private Matrix pos;
    	private Matrix vel;
    	private double fitness;
        private int dim;
        public Matrix Position { get { return pos; } set { pos = value; } }
        public Matrix Velocity { get { return vel; } set { vel = value; } }
        public double Fitness { get { return fitness; } set { fitness = value; } }
        private Random rgen = new Random();
        private double vmax = 2;
        private double lconst = 0.01;
        private double gconst = 0.01;
        public double L { get { return lconst; } set { lconst = value; } }
        public double G { get { return gconst; } set { gconst = value; } }
        public Particle(int dimensions)
    	{
            // Both matrices are 1 by dimensions, a row vector.
            pos = new Matrix(1, dimensions);
            pos.Randomize();
            vel = new Matrix(1, dimensions);
            vel.Randomize();
            dim = dimensions;
    	}
    	public void Update(Particle currentBest, Particle globalBest)
    	{
    		double ru = rgen.NextDouble();
    		double rv = rgen.NextDouble();

    		// Maps each draw from [0, 1) to [-1, 1), so a pull can point away from a best as well
    		// as toward it; 0.75 becomes 0.5 and 0.1 becomes -0.8.
    		ru = (ru - 0.5)*2;
    		rv = (rv - 0.5)*2;

    		// One random scalar scales each whole difference vector, so every dimension gets the
    		// same factor: velocity + L·ru·(local − pos) + G·rv·(global − pos).
    		vel = vel + (lconst * ru * (currentBest.GClone().Position - pos)) + (gconst * rv * (globalBest.GClone().Position-pos));
    		pos += vel;
    	}

    	#region IComparable<Particle> Members

    	public int CompareTo(Particle other)
    	{

    		// Orders by ascending fitness; Swarm reverses the sorted list so the highest fitness
    		// comes first.
    		if (fitness < other.Fitness)
    			return -1;
    		else if (fitness == other.Fitness)
    			return 0;
    		else return 1;
    	}

    	#endregion

    	#region GClonable<Particle> Members

    	public Particle GClone()
    	{
            Matrix p = pos.MClone();
            Matrix v = vel.MClone();
            Particle newP = new Particle(dim);
            newP.Velocity = v;
            newP.Position = p;
            newP.Fitness = fitness;
            newP.L = lconst;
            newP.G = gconst;
    		return newP;
    	}

    	#endregion

    	public override string ToString()
    	{
            if (pos.data == null)
                return "No data";
            string s = "[ ";
            for (int i = 0; i < pos.data.Length; i++)
            {
                s += pos.data[i] + " ";
            }
    		return s + "]";
    	}
    }
}
