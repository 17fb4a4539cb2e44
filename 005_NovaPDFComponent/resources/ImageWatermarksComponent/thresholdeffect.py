#!/usr/bin/env python3
"""Writes ThresholdEffect.ps beside this file: ThresholdEffect.fx as ps_2_0 tokens (Direct3D 9 shader
bytecode), assembled here because no HLSL compiler runs on the build machines."""
import os
import struct

TEMP, CONST, TEXTURE, COLOROUT, SAMPLER = 0, 2, 3, 8, 10        # register types
MOV, ADD, MUL, MAX, DCL, ABS, TEXLD, DEF, CMP = 1, 2, 5, 11, 31, 35, 66, 81, 88
X, Y, XYZ, XYZW = 1, 2, 7, 15                                   # write masks
ALL, XX, YY, ZZ = 0xE4, 0x00, 0x55, 0xAA                        # swizzles
NEG = 1


def reg(kind, number):
    return 0x80000000 | (kind & 7) << 28 | (kind & 0x18) << 8 | number


def dst(kind, number, mask=XYZW):
    return reg(kind, number) | mask << 16


def src(kind, number, swizzle=ALL, modifier=0):
    return reg(kind, number) | swizzle << 16 | modifier << 24


def op(code, *params):
    return [code | len(params) << 24, *params]


def f(value):
    return struct.unpack('<I', struct.pack('<f', value))[0]


program = ([0xFFFF0200]                                                               # ps_2_0
           + op(DEF, dst(CONST, 4), f(0), f(0.5), f(0), f(0))                         # def c4, 0, 0.5, 0, 0
           + op(DCL, 0x80000000, dst(TEXTURE, 0, X | Y))                              # dcl t0.xy
           + op(DCL, 0x80000000 | 2 << 27, dst(SAMPLER, 0))                           # dcl_2d s0
           + op(TEXLD, dst(TEMP, 0), src(TEXTURE, 0), src(SAMPLER, 0))                # texld r0, t0, s0
           + op(ADD, dst(TEMP, 1, XYZ), src(TEMP, 0), src(CONST, 1, ALL, NEG))        # add r1.xyz, r0, -c1
           + op(ABS, dst(TEMP, 1, XYZ), src(TEMP, 1))                                 # abs r1.xyz, r1
           + op(MAX, dst(TEMP, 1, X), src(TEMP, 1, XX), src(TEMP, 1, YY))             # max r1.x, r1.x, r1.y
           + op(MAX, dst(TEMP, 1, X), src(TEMP, 1, XX), src(TEMP, 1, ZZ))             # max r1.x, r1.x, r1.z
           + op(ADD, dst(TEMP, 1, X), src(TEMP, 1, XX, NEG), src(CONST, 0, XX))       # add r1.x, -r1.x, c0.x (>= 0: within)
           + op(CMP, dst(TEMP, 2), src(TEMP, 1, XX), src(CONST, 4, XX), src(TEMP, 0))  # cmp r2, r1.x, c4.x, r0
           + op(MOV, dst(TEMP, 3, X), src(CONST, 2, XX))                              # mov r3.x, c2.x
           + op(ADD, dst(TEMP, 3, X), src(TEMP, 3, XX, NEG), src(CONST, 4, YY))       # add r3.x, -r3.x, c4.y (>= 0: off)
           + op(CMP, dst(TEMP, 4), src(TEMP, 3, XX), src(TEMP, 0), src(TEMP, 2))      # cmp r4, r3.x, r0, r2
           + op(MUL, dst(TEMP, 5), src(TEMP, 4), src(CONST, 3, XX))                   # mul r5, r4, c3.x
           + op(MOV, dst(COLOROUT, 0), src(TEMP, 5))                                  # mov oC0, r5
           + [0x0000FFFF])                                                            # end

with open(os.path.join(os.path.dirname(os.path.abspath(__file__)), 'ThresholdEffect.ps'), 'wb') as out:
    out.write(struct.pack('<%dI' % len(program), *program))
