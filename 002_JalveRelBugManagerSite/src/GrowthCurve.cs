/*
 * Fits a three-parameter growth curve to cumulative (x, y) points by nonlinear least squares and
 * evaluates it. SetOrgData loads the points and, when no parameters exist, seeds them as [last y,
 * 0.2, 0.1]. StartCalc then runs the fit: model 1 uses the Gompertz form p0 * p1^(e^(-p2 x)), and
 * any other model the logistic p0 / (1 + p1 e^(-p2 x)). Algorithm 1 runs Marquardt, and any other
 * a downhill simplex. For p2 > 0 both forms approach p0, which PoiseX treats as the limit.
 */
using System;
using System.Drawing;

namespace JalveRel.BugManagerSite {

	public class GrowthCurve
	{
		/// <summary>
		/// Stays 0, the logistic form, until StartCalc sets it, so GetCalcY before any fit
		/// evaluates the logistic formula.
		/// </summary>
		private	int		_model = 0;

		/// <summary>
		/// _maxLoopCnt caps iterations of both fitting methods, _accuracy is their relative
		/// stopping tolerance, and _poise is the fraction of p0 that PoiseX waits for.
		/// </summary>
		private	double	_maxLoopCnt = 5000;
		private	double	_accuracy = 0.0000001;
		private	double	_poise = 0.98d;

		private	double[]	_orgX;
		private	double[]	_orgY;
		private	double[]	_para;

		public double MaxLoopCnt
		{
			get
			{
				return _maxLoopCnt;
			}
			set
			{
				_maxLoopCnt = value;
			}
		}

		public double Accuracy
		{
			get
			{
				return _accuracy;
			}
			set
			{
				_accuracy = value;
			}
		}

		public double Poise
		{
			get
			{
				return _poise;
			}
			set
			{
				_poise = value;
			}
		}

		/// <summary>
		/// This steps day by day from the last observed X until the curve exceeds Poise of the
		/// limit; it throws once the curve stops rising below that level, as it can never reach it.
		/// </summary>
		public double		PoiseX
		{
			get
			{
				// Starting at the last observed x means the result is never below the data's
				// range, so an axis scaled by it covers every point.
				double	d = _orgX[_orgX.Length - 1];
				while (true) {
					if (_para[0] * this._poise < this.GetCalcY(d))
						break;
					if (!(this.GetCalcY(d + 1) > this.GetCalcY(d)))
						throw new Exception("予測曲線が上限に届きません。");
					d++;
				}

				return d;
			}
		}

		public double GetOrgX(int i)
		{
			return _orgX[i];
		}

		public double GetOrgY(int i)
		{
			return _orgY[i];
		}

		public double GetCalcY(double x)
		{
			if (_model == 1) {
				return _para[0] * System.Math.Pow(_para[1], System.Math.Exp(-_para[2] * x));
			}
			else {
				return _para[0] / (1 + _para[1] * System.Math.Exp(-_para[2] * x));
			}
		}

		public void SetOrgData(Point[] pt)
		{
			_orgX = new double[pt.Length];
			_orgY = new double[pt.Length];

			int	i;

			for (i = 0; i < pt.Length; i++) {
				_orgX[i] = pt[i].X;
				_orgY[i] = pt[i].Y;
			}

			// Parameters are seeded only when none exist, so a later call keeps values from
			// SetPara or an earlier fit. The seeded limit is the last y, which for a running total
			// is its largest value.
			if (_para == null) {
				_para = new double[3];
				_para[0] = pt[pt.Length - 1].Y;
				_para[1] = 0.2;
				_para[2] = 1.0 / 10;
			}
		}

		public void SetPara(double[] p)
		{
			_para = new double[p.Length];
			int	i;
			for (i = 0; i < p.Length; i++)
				_para[i] = p[i];
		}

		public double GetPara(int i)
		{
			return _para[i];
		}
		
		public void StartCalc(int model, int algo)
		{
			_model = model;

			Point[]	pt = new Point[_orgX.Length];
			int		i;

			for (i = 0; i < pt.Length; i++) {
				pt[i].X = (int)_orgX[i];
				pt[i].Y = (int)_orgY[i];
			}

			// The fit works on a copy, and _para changes only after Marquardt or Simplex returns,
			// so a thrown exception leaves the previous parameters in place.
			double[]	tmpPara = new double[_para.Length];
			int		j;
			for (j = 0; j < tmpPara.Length; j++) {
				tmpPara[j] = _para[j];
			}

			switch (algo) {
				case 1 :		// Marquardt
					Marquardt(pt, tmpPara);
					break;
				default:	// Simplex
					Simplex(pt, tmpPara);
					break;
			}

			for (j = 0; j < tmpPara.Length; j++)
				_para[j] = tmpPara[j];
		}

		private double Func(double x_value, double[] p, double[,] fj, int kdif, int i)
		{
			if (_model == 1) {
				return FuncGompertz(x_value, p, fj, kdif, i);
			}
			else {
				return FuncLogistic(x_value, p, fj, kdif, i);
			}
		}

		private double FuncGompertz(double x_value, double[] p, double[,] fj, int kdif, int i)
		{
			// With p1 <= 0, Pow can yield NaN and Log(p1) is undefined. The flat 99999 gives such
			// trial points a large residual instead.
			if (p[1] <= 0)
				return 99999;
			
			// With kdif nonzero, row i of fj receives the partial derivatives with respect to p0,
			// p1 and p2, forming the Jacobian that SolinvFit uses. Residual passes 0 and leaves fj
			// untouched.
			if (kdif != 0) {
				double	ex = System.Math.Exp(p[2] * x_value);
				double	pow = System.Math.Pow(p[1], 1 / ex);
				fj[i,0] = pow;
				fj[i,1] = p[0] * pow / (p[1] * ex);
				fj[i,2] = -System.Math.Log(p[1]) * p[0] * x_value * pow / ex;
			}

			return p[0] * System.Math.Pow(p[1], System.Math.Exp(-p[2] * x_value));
		}
		
		private double FuncLogistic(double x_value, double[] p, double[,] fj, int kdif, int i)
		{
			if (kdif != 0) {
				double	e1 = System.Math.Exp(p[2] * x_value);
				double	e2 = System.Math.Exp(p[2] * x_value * 2);
				double	tmp = 1 / (e2 + 2 * p[1] * e1 + p[1] * p[1]);
				fj[i,0] = e1 / (e1 + p[1]);
				fj[i,1] = -p[0] * e1 * tmp;
				fj[i,2] = p[0] * p[1] * x_value * e1 * tmp;
			}

			return p[0] / (1 + p[1] * System.Math.Exp(-p[2] * x_value));
		}

		private double Residual(
				Point[]	pt,
				double[]	p, 
				double[,]	fj	)
		{
			int		i;
			double	df;
			double	res = 0;
			for (i = 0; i < pt.Length; i++) {
				df = pt[i].Y - Func(pt[i].X, p, fj, 0, i);
				res += df * df;
			}	    
			return res;
		}

		/// <summary>
		/// Computes one damped Gauss-Newton step from p0. Rows 0..n-1 of fj get the Jacobian, with
		/// the residual y - f in column np, and ff gets the gradient J^T r. Then np rows of
		/// sqrt(cterm) times the identity, with a zero right-hand side, are appended. Householder
		/// orthogonalisation and back substitution give the delta that minimises |J delta - r|^2 +
		/// cterm |delta|^2. Returns the residual sum at p0.
		/// </summary>
		private double SolinvFit(
				Point[]	pt,		//pointer for data
				double[]	p0,		//initial values for parameters
				double[]	p,		//pointer for parameters
				double[]	d,		//pointer for temporal memory
				double[,]	fj,		//pointer for coefficient matrix
				double[]	ff,		//pointer for RHS vector
				double[]	delta,	//pointer for changes in parameters
				double	cterm	//constraint term for SOLINV
			)
		{
			int		i, j, k, l, m;
			double	fval;
			double	temp;
			double	square;	//operator for Householder transformation
			double	det;

			int		np = p0.Length;

			// Sets initial values of parameters and compute residual vector
			for (j = 0; j < np; j++) {
				p[j] = p0[j];
			}
			det = Residual(pt, p, fj);

			// Clculates residual vector f=F(x)
			for (i = 0; i < pt.Length; i++) {
				fval = Func(pt[i].X, p, fj, 1, i);
				fj[i,np] = pt[i].Y - fval;
			}

			// Calculates gradient F'(x)*fj[n,np] with transpose F'(x) of F'(x)
			for (j = 0; j < np; j++) {
				temp = 0.0;
				for (i = 0; i < pt.Length; i++) {
					temp += fj[i,j] * fj[i,np];
				}
				ff[j] = temp;
			}

			l = pt.Length;
			m = pt.Length + np;
			for (j = 0; j < np; j++) {
				for (i = 0; i < np; i++) {
					if (j == i) {
						fj[l + j,i] = Math.Sqrt(cterm);
					}
					else {
						fj[l + j,i] = 0.0;
					}
				}
				fj[l + j,np] = 0.0;
			}

			// Orthogonalizes by the House transformation
			square = 1.0e-30;
			for (j = 0; j <= np; j++) {
				temp = 0.0;
				for (i = j; i < m; i++) {
					d[i] = fj[i,j];
					temp += d[i] * d[i];
				}
				// A column whose remaining norm is below 1e-30 gets a zero diagonal, and the back
				// substitution then sets that parameter's change to 0 rather than dividing by
				// zero.
				if (temp < square) {
					fval = 0.0;
				}
				else {
					fval = Math.Sqrt(temp);
					if (fj[j,j] >= 0.0) {
						fval = -fval;
					}
					d[j] = fj[j,j] - fval;
					temp -= fj[j,j] * fval;
					for (k = j + 1; k <= np; k++) {
						double	t = 0.0;
						for (i = j; i < m; i++) {
							t += d[i] * fj[i,k];
						}
						t /= temp;
						for (i = j; i < m; i++) {
							fj[i,k] = fj[i,k] - d[i] * t;
						}
					}
				}
				fj[j,j] = fval;
			}

			// Calculates changes of parameters for Marquardt's method by Crout's method
			m = l;
			for (i = np - 1; i >= 0; i--) {
				double	t = fj[i,np];
				for (j = i + 1; j < np; j++) {
					t -= delta[j] * fj[i,j];
				}
				if (fj[i,i] == 0.0) {
					delta[i] = 0.0;
				}
				else {
					delta[i] = t / fj[i,i];
				}
			}
			return det;
		}

		//マルカート法による非線形最小二乗法
		private void Marquardt(Point[] pt, double[] para)
		{
			double	ita = 0.0D;
			double	bita = 0.0D;
			int		qc, np;
			double	d;
			double	ob, ob1, df, r;
			
			double[]	bb, param, paramp, paramm;
			double[,]	t;

			int		i, j, k;
			int		n, mm;

			n = pt.Length;

			qc = 0;
			np = para.Length;
			mm = n + np;

			t = new double[mm,np + 1];			/* 制約条件行列 */
			bb = new double[np];					/* 修正量ベクトル */
			param = new double[np];				/* 現在点パラメーター */
			paramp = new double[np];				/* 新パラメータ ParamP */
			paramm = new double[np];				/* 旧パラメータ P */
			double[]	c = new double[np];			/* 上り 度ベクトル */
			double[]	w = new double[n + np];		/* ワーク用ベクトル */

			double	yaku = 100;
			for (i = 0; i < np; i++) {
				paramm[i] = para[i];
			}
			for (k = 1; k <= _maxLoopCnt; k++) {

				//モデル関数とヤコビアン(ヤコビ行列)の計算
				r = SolinvFit(pt, paramm, param, w, t, c, bb, yaku);
				ob1 = r;

				qc = 0;
				for (j = 0; j < np; j++) {
					paramp[j] = paramm[j] + bb[j];
					// qc stays 1 while any parameter still moves by more than _accuracy relative
					// to its new value.
					if (Math.Abs(bb[j] / paramp[j]) > _accuracy)
						qc = 1;
				}
          
				d = 0.0;
				for (i = 0; i < np; i++) {
					// d is the change the linearised model predicts, -(c + yaku * bb) . bb, which
					// is negative when the step should help.
					d -= (c[i] + yaku * bb[i]) * bb[i];
				}

				for (i = 0; i < np; i++) {
					param[i] = paramp[i];
				}

				//新点での非線形最小二乗法の目的関数の計算
				r = Residual(pt, param, t);
				ob = r;

				if (ob == 0) 
					break;

				df = ob - ob1;
				if (df <= 0.0) {//収束判定
					bita = 0.0;
					if (ita == 1.0) 
						ita = 0.0;
					// Ratio of actual to predicted change. For example, predicted -10 and actual
					// -9 give 0.9, which is above 0.75, so the damping halves from 100 to 50; a
					// ratio under 0.25 multiplies it by 5.
					d = df / d;
					if (-df / ob < _accuracy && qc == 0)
						break;	//収束

					if (d > 0.75) {
						yaku *= 0.5;
					}
					else if (d < 0.25) {
						yaku *= 5.0;
					}
					for (i = 0; i < np; i++) {
						paramm[i] = paramp[i];
					}
				}
				else {
					bita += 1.0;
					ita = 1.0;
					// After more than 10 consecutive rejected steps, the fit throws if parameters
					// were still moving; otherwise it accepts the trial point and goes on.
					if (bita > 10.0) {
						if (qc == 1) 
							throw new Exception("発散してしまいました。初期値が不適当です。");
						for (i = 0; i < np; i++) {
							paramm[i] = paramp[i];
						}	
					}
					else {
						yaku *= 5.0;
						k--;
					}
				}
			}	
			// Also throws when the final step still changed a parameter by more than _accuracy. On
			// success, para receives the last trial point.
			if (k > _maxLoopCnt || qc != 0)	
				throw new Exception("収束しませんでした！初期値が不適当です。");
			
			for (i = 0; i < np; i++) {
				para[i] = param[i];
			}
		}

		/// <summary>
		/// Downhill simplex over u parameters. Columns 0..u of xx are the u + 1 vertices, xg holds
		/// their residuals, and columns u + 1 and u + 2 hold trial points. Each pass finds the
		/// worst vertex i1 and the best i2, and sums all vertices into res. It then replaces the
		/// worst vertex by a reflected, expanded or contracted point, or shrinks the simplex toward
		/// the best.
		/// </summary>
		private void Simplex(Point[] pt, double[] para)
		{
			int		i, j;

			int		u;
			double	c;
			double	[,]xx, pp;
			double	[]xg, param, res, start;
			double	a1, a2, a, b, b1;

			long	k1;
			int		k2;
			int		len, i1, i2 = 0;

			u = para.Length;
			xx = new double[u + 1, u + 4];
			xg = new double[u + 4];
			param = new double[u];
			res = new double[u];
			pp = new double[pt.Length + u, u];
			start = new double[u + 1];

			for (i = 0; i < u; i++) {
				start[i] = para[i];
			}
			
			double[]	RndArray = new double[u + 1];

			for (j = 0; j < u; j++) {
				// Each pass builds a Random with the same seed, so every parameter shifts by the
				// same fraction of itself, within ±5%, and runs repeat exactly. Vertex j perturbs
				// only parameter j, and vertex u is the unchanged start point.
				Random wRand = new Random(1000);
				//値0.1の意味する項
				RndArray[j] = start[j] * (wRand.NextDouble() * 0.1 - 0.05);
			}

			c = (u + 1);
            
			a1 = 2.0 / u;
			a2 = 3.0 / u;

			// Let res be the sum of all u + 1 vertices and w the worst vertex. Then a1 * res - b *
			// w equals 2 * centroid - w, the reflection through the other u vertices' centroid,
			// and a2 * res - b1 * w equals 3 * centroid - 2w, the expansion.
			b = (c + 1.0) / u;
			b1 = (2.0 * c + 1.0) / u;

			for (k1 = 1; k1 <= u + 1; k1++) {
				for (i1 = 1; i1 <= u; i1++) {
					xx[i1 - 1, k1 - 1] = start[i1 - 1]; //初期値のセットであるから。
					if (k1 == i1) {
						//初期値にランダムな値を加えた値をセットする。
						xx[i1 - 1, k1 - 1] = start[i1 - 1] + RndArray[k1 - 1];
					}
				}
                

				for (i2 = 0; i2 < u; i2++) {
					param[i2] = xx[i2, k1 - 1];
				}
				a = Residual(pt, param, pp);

				xg[k1 - 1] = a;
			}
            
			k2 = 0;
			len = 0;
			for (k1 = 1; k1 <= _maxLoopCnt; k1++) {
				len = 0;
				for (i1 = 0; i1 < u; i1++) {
					res[i1] = 0.0;
				}

				i1 = 0;
				i2 = 0;

				for (k2 = 1; k2 <= u + 1; k2++) {
					if (xg[k2 - 1] > xg[i1]) i1 = k2 - 1;
					if (xg[k2 - 1] < xg[i2]) i2 = k2 - 1;
					for (i = 0; i < u; i++) {
						res[i] = res[i] + xx[i, k2 - 1];
					}
				}

				len += 1;
				// Stops when the worst or best residual is under _accuracy, or when the relative
				// spread (worst - best) / best is at most _accuracy.
				if (len > _maxLoopCnt || xg[i1] < _accuracy || xg[i2] < _accuracy || (xg[i1] - xg[i2]) / xg[i2] <= _accuracy)
					break;

				len = 0;
				k2 = u + 2;

				for (i = 0; i < u; i++) {
					xx[i, k2 - 1] = a1 * res[i] - b * xx[i, i1];
					param[i] = xx[i, k2 - 1];
				}
				
				a = Residual(pt, param, pp);

				xg[k2 - 1] = a;
				if (xg[k2 - 1] < xg[i2]) {
					k2 += 1;

					for (i = 0; i < u; i++) {
						xx[i, k2 - 1] = a2 * res[i] - b1 * xx[i, i1];
						param[i] = xx[i, k2 - 1];
					}
					
					a = Residual(pt, param, pp);
					xg[k2 - 1] = a;
                    
					// The expansion is kept only if it is no worse than the reflection; otherwise
					// k2 steps back to the reflected point.
					if (xg[k2 - 1] > xg[k2 - 2]) {
						k2 -= 1;
					}
				}
				else if (xg[k2 - 1] > xg[i1]) {
					k2 += 1;
					for (i = 0; i < u; i++) {
						// When the reflection is worse than the worst vertex, the mean of all u +
						// 1 vertices is tried. If that is no better than the worst either, every
						// other vertex moves halfway toward the best and the pass restarts.
						xx[i, k2 - 1] = res[i] / c;
						param[i] = xx[i, k2 - 1];
					}

					a = Residual(pt, param, pp);
					xg[k2 - 1] = a;
                    
					if (xg[k2 - 1] >= xg[i1]) {
						for (k2 = 1; k2 <= u + 1; k2++) {
							if (k2 - 1 != i2) {
								for (i = 0; i < u; i++) {
									xx[i, k2 - 1] = (xx[i, k2 - 1] + xx[i, i2]) * 0.5;
									param[i] = xx[i, k2 - 1];
								}

								a = Residual(pt, param, pp);
								xg[k2 - 1] = a;
							}
						}
						continue;
					}
				}

				for (i = 0; i < u; i++) {
					// Whichever trial point column k2 - 1 now names replaces the worst vertex.
					xx[i, i1] = xx[i, k2 - 1];
				}
                xg[i1] = xg[k2 - 1];
			}

			if (len > _maxLoopCnt || k1 > _maxLoopCnt) {
				throw new Exception("収束しませんでした。");
			}
						      
			// The result is the best vertex of the simplex, not the last point evaluated.
			for (i = 0; i < u; i++) {
				para[i] = xx[i, i2];
			}
		}
	}
}
