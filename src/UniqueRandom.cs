/*
 * Draws integers from imin to imax with no repeats, marking used offsets in check. Urand picks a
 * random rank among the unused values and walks circularly from just after the last pick to find
 * it. Once every value has been drawn it returns imin - 1 until Reset.
 */
using UnityEngine;
using System;

class UniqueRandom{
	
	int rand_max;
	int rand_min;
	int rand_range;
	bool[] check	;
	System.Random rand;
	int last_num;
	int remain;
	public UniqueRandom(int imin,int imax){
		rand_max=imax;
		rand_min=imin;
		rand_range=imax-imin+1;
		
		check= new bool[rand_range];
		Reset();
	}
	public void Reset(){
		
		for(int i=0; i<rand_range; ++i ){
			check[i]=false;
		}
		rand = new System.Random();
		last_num = 0;
		remain = rand_range;
	}
	public int Urand(){
		if(remain==0){
			return rand_min-1;
		}
		// Next's upper bound is exclusive, so rand_max + 1 lets next reach rand_max.
		int next = rand.Next(rand_min,rand_max+1);
		int cnt=last_num+1;
		int i=rand_min;
		while(i<=rand_max) {
			if(cnt>=rand_range){
				cnt=0;
			}
			if(!check[cnt]){
				if(i==next){
					break;
				}
				i++;
			}
			cnt++;
		}
		check[cnt]=true;
	    last_num = cnt;
		remain--;
		return cnt+rand_min;
	}
};
