/* Part of the stand-in for the platform: the native x86 disassembler x86-64-Disassembler.dll that the
 * listings of the x86 code generators (parts 016 and 100) call, over the x86 disassembler of the
 * capstone library (Debian's libcapstone). Built with gcc into bin/x86-64-Disassembler.dll (the
 * parts look for that file in the working folder) and mapped by the <dllmap> in the parts'
 * <assembly>.dll.config. */
#include <stdio.h>
#include <capstone/capstone.h>

/* One capstone handle for 32-bit and one for 64-bit code, opened on first use. */
static csh s_handle[2];
static int s_open[2];

/* Disassembles the one instruction at the start of instruction (length bytes, placed at address)
 * into output ("mnemonic operands", at most outputSize characters with the terminator), as 64-bit
 * code where x86_64 is set, else as 32-bit code. Gives the instruction's length, or 0 where the
 * bytes are no valid instruction. */
int Disassemble(const unsigned char *instruction, unsigned int length, unsigned int address,
                char *output, int outputSize, int x86_64)
{
    int mode = x86_64 ? 1 : 0;
    cs_insn *insn;
    size_t count;
    int size = 0;

    if (outputSize > 0)
        output[0] = '\0';
    if (!s_open[mode])
    {
        if (cs_open(CS_ARCH_X86, mode ? CS_MODE_64 : CS_MODE_32, &s_handle[mode]) != CS_ERR_OK)
            return 0;
        s_open[mode] = 1;
    }
    count = cs_disasm(s_handle[mode], instruction, length, address, 1, &insn);
    if (count > 0)
    {
        if (insn[0].op_str[0] != '\0')
            snprintf(output, outputSize, "%s %s", insn[0].mnemonic, insn[0].op_str);
        else
            snprintf(output, outputSize, "%s", insn[0].mnemonic);
        size = insn[0].size;
        cs_free(insn, count);
    }
    return size;
}
