// Runs the page's own scripts (blocks.js, page.js) against Blockly in node, on a headless workspace.
'use strict';
const test = require('node:test');
const assert = require('node:assert');
const fs = require('fs');
const path = require('path');
const vm = require('vm');

globalThis.Blockly = require('blockly');
globalThis.python = require('blockly/python');
globalThis.javascript = require('blockly/javascript');
for (const file of ['blocks.js', 'page.js']) {
  vm.runInThisContext(fs.readFileSync(path.join(__dirname, '..', file), 'utf8'), { filename: file });
}

// the XML GlobalProjectConfig writes for a new project
const NEW_PROJECT = '<xml xmlns="https://developers.google.com/blockly/xml"><block type="program_start" x="425" y="25"><next><block type="program_end"></block></next></block></xml>';

const num = (n) => `<value name="${n[0]}"><shadow type="math_number"><field name="NUM">${n[1]}</field></shadow></value>`;
const drone = (type, fields, values, next) =>
  `<block type="${type}"><field name="FLIGHT">f1</field>${fields.map((f) => `<field name="${f[0]}">${f[1]}</field>`).join('')}` +
  `${values.map(num).join('')}${next ? `<next>${next}</next>` : ''}</block>`;

const PROGRAM = '<xml xmlns="https://developers.google.com/blockly/xml"><block type="program_start"><next>' +
  drone('take_off', [], [['HEIGHT', 100]],
    drone('move_dir', [['DIRECTION', 'front']], [['DISTANCE', 50]],
      '<block type="controls_if"><value name="IF0"><block type="logic_compare"><field name="OP">GT</field>' +
      '<value name="A"><block type="read_alt"><field name="FLIGHT">f1</field></block></value>' + num(['B', 50]).replace('name="B"', 'name="B"') +
      '</block></value><statement name="DO0">' + drone('led_all_on', [['COLOR', '#FF0000']], []) + '</statement><next>' +
      drone('flip', [['DIRECTION', 'front']], [], '<block type="log"><value name="TEXT"><block type="text">' +
        '<field name="TEXT">起飞完成</field></block></value><next><block type="program_end"></block></next></block>') +
      '</next></block>')) +
  '</next></block></xml>';

test.beforeEach(() => {
  globalThis.workspace = new Blockly.Workspace();
  flights.length = 0;
  addFlight('飞行器1', 'f1');
});

test('the new project XML opens, saves and replaces what was there', () => {
  openBlocks(PROGRAM);
  openBlocks(NEW_PROJECT);
  assert.deepStrictEqual(workspace.getAllBlocks(true).map((b) => b.type), ['program_start', 'program_end']);
  assert.strictEqual(workspaceToPythonCode(), 'start()\nend()\n');
  assert.match(blocksToXml(), /^<xml xmlns="https:\/\/developers.google.com\/blockly\/xml">.*program_start.*program_end/);
  clearBlocks();
  assert.strictEqual(workspace.getAllBlocks(false).length, 0);
});

test('a program yields the gtrms Python without the waitable argument', () => {
  openBlocks(PROGRAM);
  assert.strictEqual(workspaceToPythonCode(),
    'start()\ntake_off(f1, 100)\nmove_front(f1, 50)\nif read_alt(f1) > 50:\n  light_on(f1, 0xFF0000)\nflip(f1, "front")\nprint(\'起飞完成\')\nend()\n');
  assert.match(workspaceToJsCode(), /await CSharp\.take_off\("f1", 100\);/);
});

test('running it calls the CSharp methods in order with their arguments, text from the toolbox included', async () => {
  assert.ok(toolbox().contents[0].contents.some((b) => b.type === 'text'));
  openBlocks(PROGRAM);
  const calls = [];
  globalThis.CSharp = new Proxy({}, {
    get: (target, name) => async (...args) => { calls.push([name, ...args]); return name === 'read_alt' ? 120 : 1; }
  });
  await executeJavaScript(1);
  assert.deepStrictEqual(calls, [
    ['start'], ['take_off', 'f1', 100], ['move_dir', 'f1', 'front', 50], ['read_alt', 'f1'],
    ['ledAllOn', 'f1', '#FF0000'], ['flip', 'f1', 'front'], ['log', '起飞完成'], ['stop']]);
});

test('stopBlocks halts the run before the next block', async () => {
  openBlocks(PROGRAM);
  const calls = [];
  globalThis.CSharp = new Proxy({}, {
    get: (target, name) => async (...args) => { calls.push(name); if (name === 'take_off') stopBlocks(); return 1; }
  });
  await executeJavaScript(0);
  assert.deepStrictEqual(calls, ['start', 'take_off']);
});

test('drone blocks offer the flights kept by addFlight and removeFlight', () => {
  addFlight('飞行器2', 'f2');
  addFlight('飞行器2', 'f2');
  assert.deepStrictEqual(flightOptions(), [['飞行器1', 'f1'], ['飞行器2', 'f2']]);
  removeFlight('飞行器1', 'f1');
  assert.deepStrictEqual(flightOptions(), [['飞行器2', 'f2']]);
  removeFlight('飞行器2', 'f2');
  assert.deepStrictEqual(flightOptions(), [['无飞行器', 'f0']]);
});

test('the page injects Blockly without sounds, which a page opened from file:// may not fetch', () => {
  let options;
  const page = fs.readFileSync(path.join(__dirname, '..', 'page.js'), 'utf8');
  vm.runInNewContext(page, {
    Blockly: { ...Blockly, inject: (div, o) => { options = o; return new Blockly.Workspace(); } },
    DRONE_BLOCKS, document: { getElementById: () => ({}) }
  });
  assert.strictEqual(options.sounds, false);
});
